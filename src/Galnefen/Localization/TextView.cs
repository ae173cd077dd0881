/*
 * Keeps a TextMeshPro text in step with a source string and its format arguments. The string set
 * in code, or baseString when none is set, is formatted by Localizer.GetString, passed through
 * TextController.I.ProcessString and written to text. Refresh runs on enable, on every setter, and
 * whenever TextController.onRefreshAll fires while the view is enabled.
 */
namespace Galnefen.Localization
{
	/// <summary>
	/// <para>Attach this component to any <see cref="TMPro.TMP_Text" /> element to localize it!</para>
	/// </summary>
	[UnityEngine.DisallowMultipleComponent]
	public class TextView : UnityEngine.MonoBehaviour
	{
		public delegate void StringChangedDelegate(string newString);
		public event StringChangedDelegate onStringChanged;

		[DisableInInspector]
		public TMPro.TMP_Text text;
		[UnityEngine.TextArea]
		public string baseString; // The string for this component, before internal localization

		private string internalString; // This component's string, after internal localization
		private object[] arguments;

		#region Monobehaviour:

		private void OnValidate()
		{
			text = GetComponent<TMPro.TMP_Text>();
		}

		private void OnEnable()
		{
			// OnValidate runs only in the editor, so a view that was never validated finds its
			// text here.
			if (text == null) OnValidate();
			Refresh();
			// Subscribes after the first Refresh; the matching unsubscribe in OnDisable keeps
			// disabled views from being refreshed.
			TextController.onRefreshAll += Refresh;
		}

		private void OnDisable()
		{
			TextController.onRefreshAll -= Refresh;
		}

		#endregion

		#region TextView Interface:
		/// <summary>
		/// <para>Get the localized string associated with this text view</para>
		/// </summary>
		public string localizedString
		{
			get
			{
				return internalString;
			}
			set
			{
				SetString(value);
			}
		}

		/// <summary>
		/// Keeps any arguments from an earlier call; listeners receive the raw string before it is
		/// formatted.
		/// </summary>
		public void SetString(string str)
		{
			internalString = str;

			if (onStringChanged != null)
			{
				onStringChanged.Invoke(str);
			}

			Refresh();
		}

		public void SetString(string str, params object[] args)
		{
			internalString = str;
			arguments = args;
			if (onStringChanged != null)
			{
				onStringChanged.Invoke(str);
			}

			Refresh();
		}

		public void SetArguments(params object[] args)
		{
			arguments = args;
			Refresh();
		}

		/// <summary>
		/// async void, so callers do not wait, and the text may be written after the one-frame wait
		/// below.
		/// </summary>
		public async void Refresh()
		{
			// Default to baseString if internal has not been initialized
			if (string.IsNullOrEmpty(internalString))
			{
				// Passing null or an empty string to SetString therefore shows baseString on the
				// next refresh.
				internalString = baseString;
			}

			// Get the localized text from the localizer.
			// Pass the internal return through TextController++, if it exists
			// Set this TMPro component's text to match
			if (!string.IsNullOrEmpty(internalString))
			{
				string localizedText = await Localizer.GetString(internalString, arguments);

				if (TextController.I == null)
				{
					// Polyfill to reattempt the localization a frame later
					try
					{
						// If the wait throws, the refresh is abandoned and the text is left as it
						// was.
						await AsyncUtils.WaitOneFrame(null);
					}
					catch
					{
						return;
					}
					// End Polyfill
					// Still no controller a frame later: the text is left as it was.
					if (TextController.I == null) return;
				}

				text.text = TextController.I.ProcessString(localizedText);
			}
			else
			{
				// If the internal string (and by extension, the base string) is empty, clear the text
				text.text = "";
			}
		}

		#endregion
	}
}
