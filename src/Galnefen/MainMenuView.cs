/*
 * Presents the title menu by forwarding each button's confirm to a public Action that a controller
 * assigns. The two social buttons share one onClickSocial callback and pass a SocialLink value,
 * and the version field shows BuildData's buildVersion. Handlers are attached in OnEnable and
 * removed in OnDisable, so the callbacks fire only while the object is enabled, and the debug
 * button is skipped when unassigned.
 */
using System;
using TMPro;
using UnityEngine;

namespace Galnefen {
	public class MainMenuView : MonoBehaviour {
		public Action onClickContinue;
		public Action onClickNewGame;
		public Action onClickLoad;
		public Action onClickSettings;
		public Action onClickQuit;
		public Action onClickDebug;
		public Action<SocialLink> onClickSocial;

		public ToggleButtonGroup buttonGroup;
		public ToggleButton continueButton;
		public ToggleButton newGameButton;
		public ToggleButton loadButton;
		public ToggleButton settingsButton;
		public ToggleButton quitButton;
		public ToggleButton twitterButton;
		public ToggleButton discordButton;
		[Tooltip("A temporary button for testing things in the build. It should be empty for the release build.")]
		public ToggleButton debugButton;
		public TMP_Text versionField;

		protected virtual void Awake() {
			versionField.text = BuildData.I.buildVersion;
		}

		/// <summary>
		/// Uses += so other listeners on the same buttons stay attached, and the matching -= in
		/// OnDisable stops a re-enable from adding a second subscription.
		/// </summary>
		protected virtual void OnEnable() {
			continueButton.onConfirm += OnClickContinue;
			newGameButton.onConfirm += OnClickNewGame;
			loadButton.onConfirm += OnClickLoad;
			settingsButton.onConfirm += OnClickSettings;
			quitButton.onConfirm += OnClickQuit;
			twitterButton.onConfirm += OnClickTwitter;
			discordButton.onConfirm += OnClickDiscord;
            if (debugButton != null) debugButton.onConfirm += OnClickDebug;
		}

		protected virtual void OnDisable() {
			continueButton.onConfirm -= OnClickContinue;
			newGameButton.onConfirm -= OnClickNewGame;
			loadButton.onConfirm -= OnClickLoad;
			settingsButton.onConfirm -= OnClickSettings;
			quitButton.onConfirm -= OnClickQuit;
			twitterButton.onConfirm -= OnClickTwitter;
			discordButton.onConfirm -= OnClickDiscord;
			if (debugButton != null) debugButton.onConfirm -= OnClickDebug;
		}

		/// <summary>
		/// Activates or deactivates the continue button's GameObject; the handler subscribed in
		/// OnEnable stays attached either way.
		/// </summary>
		public void ShowContinueButton(bool flag) {
			continueButton.gameObject.SetActive(flag);
		}

		void OnClickContinue() {
			onClickContinue?.Invoke();
		}

		void OnClickNewGame() {
			onClickNewGame?.Invoke();
		}

		void OnClickLoad() {
			onClickLoad?.Invoke();
		}

		void OnClickSettings() {
			onClickSettings?.Invoke();
		}

		void OnClickQuit() {
			onClickQuit?.Invoke();
		}

		/// <summary>
		/// Both social buttons go through onClickSocial and differ only in the SocialLink value
		/// passed.
		/// </summary>
		void OnClickTwitter() {
			onClickSocial?.Invoke(SocialLink.Twitter);
		}

		void OnClickDiscord() {
			onClickSocial?.Invoke(SocialLink.Discord);
		}
		void OnClickDebug() {
			onClickDebug?.Invoke();
		}
	}
}
