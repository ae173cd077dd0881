/*
 * Coordinates the save menu: it relays list events, keeps the save chosen by a click, and enables
 * the load and delete buttons only while a save is chosen. It raises onLoadSave, onDeleteSave and
 * onClickClose for a controller to handle. Hovering or navigating to a panel only updates the
 * details view; a click also makes that save the target of load and delete and moves focus to the
 * footer buttons. Its static helpers format a save's name and local date for the panels and the
 * details view.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Galnefen.Localization;

namespace Galnefen.SaveSystem {
	public class SaveMenuView : OpenCloseView {
		//
		// Admin
		//
		public Action<VoSave> onLoadSave;
		public Action<VoSave> onDeleteSave;
		public Action onClickClose;
		//
		// General
		//
		[Header("General")]
		public ToggleButtonGroup footerButtonGroup;
		[SerializeField] ToggleButton loadButton;
		[SerializeField] ToggleButton deleteButton;
		[SerializeField] ToggleButton closeButton;
		[SerializeField] SaveListView list;
		[SerializeField] SaveDetailsView details;
		VoSave save;
		//
		// Lifecycle
		//
		protected override void OnEnable () {
			base.OnEnable();
			// Every enable starts with no save chosen and both action buttons disabled.
			DeselectSave();
			list.onClickSave += OnClickSave;
			list.onSelectSave += OnSelectSave;
			loadButton.onConfirm += OnClickLoad;
			deleteButton.onConfirm += OnClickDelete;
			closeButton.onConfirm += OnClickClose;
			ToggleButtonGroup.RegisterPendingFocus(list.buttonGroup, 10);
		}

		protected override void OnDisable () {
			base.OnDisable();
			list.onClickSave -= OnClickSave;
			list.onSelectSave -= OnSelectSave;
			loadButton.onConfirm -= OnClickLoad;
			deleteButton.onConfirm -= OnClickDelete;
			closeButton.onConfirm -= OnClickClose;
			list.buttonGroup.LoseFocus(true);
			ToggleButtonGroup.UnregisterPendingFocus(list.buttonGroup);
		}

		protected virtual void Update () {
			// Cancel closes the menu only when no button group has focus or the save list has it,
			// so pressing cancel while the footer buttons are focused does not close it here.
			if (GalnefenInput.I.IsCancelButtonDown() && (!ToggleButtonGroup.IsAnythingFocused() || list.buttonGroup.isFocused)) {
				onClickClose?.Invoke();
			}
		}
		//
		// Public
		//
		public void AddSave (VoSave save) {
			list.AddSave(save);
		}
		
		public void RemoveSave (VoSave save) {
			// Clearing the choice first keeps load and delete from targeting a removed save.
			if (this.save == save) DeselectSave();
			list.RemoveSave(save);
		}

		public void SetSaves (System.Collections.Generic.IEnumerable<VoSave> saves) {
			DeselectSave();
			list.SetSaves(saves);
		}

		public void SelectSave (VoSave save) {
			this.save = save;
			details.SetSave(save);
			loadButton.interactable = true;
			deleteButton.interactable = true;
			list.buttonGroup.LoseFocus(true);
			footerButtonGroup.Focus(null);
		}

		public void DeselectSave () {
			this.save = null;
			details.Clear();
			footerButtonGroup.LoseFocus(true);
			loadButton.interactable = false;
			deleteButton.interactable = false;
		}
		//
		// Helper
		//
		public static async Task<string> FormatSaveName (VoSave save) {
			// The name resolves in order: localization key, then plain name, then the localized
			// "Untitled" string. Whitespace-only values count as empty.
			if (save.metadata.nameLocalizationKey != null && save.metadata.nameLocalizationKey.Trim().Length > 0) {
				return await Localizer.GetString(save.metadata.nameLocalizationKey);
			}
			else if (save.metadata.name != null && save.metadata.name.Trim().Length > 0) {
				return save.metadata.name;
			}
			else {
				return await Localizer.GetString("Untitled");
			}
		}
		
		public static string FormatSaveDate (VoSave save) {
			try {
				// The stored string is treated as UTC and converted to the current time zone.
				DateTime dateTime = DateTime.Parse(save.metadata.datetime, CultureInfo.InvariantCulture);
				dateTime = TimeZoneInfo.ConvertTimeFromUtc(dateTime, Localizer.currentTimeZone);
				string pattern = Localizer.currentCulture.DateTimeFormat.FullDateTimePattern;
				// Removes the weekday from the culture's full pattern, so "dddd, MMMM d, yyyy
				// h:mm:ss tt" becomes "MMMM d, yyyy h:mm:ss tt".
				pattern = pattern.Replace("dddd ", "");
				pattern = pattern.Replace("dddd, ", "");
				if (Localizer.currentLanguage == Localizer.Language.Arabic) {
					// Arabic uses the en-GB general date format instead of its own culture pattern
					return dateTime.ToString("G", CultureInfo.CreateSpecificCulture("en-GB"));
				}
				else {
					return dateTime.ToString(pattern, Localizer.currentCulture);
				}
			}
			catch {
				if (save == null) {
					Debug.LogWarning("Failed to parse datetime of null save");
				}
				else if (save.metadata == null) {
					Debug.LogWarning("Failed to parse datetime of save with null metadata");
				}
				else {
					Debug.LogWarning("Failed to parse save datetime: " + save.metadata.datetime);
				}
				return null;
			}
		}
		//
		// Events
		//
		void OnClickSave (VoSave save) {
			SelectSave(save);
		}
		
		void OnSelectSave (VoSave save) {
			details.SetSave(save);
		}

		void OnClickLoad () {
			if (save != null) {
				onLoadSave?.Invoke(save);
			}
		}

		void OnClickDelete () {
			if (save != null) {
				onDeleteSave?.Invoke(save);
			}
		}

		void OnClickClose () {
			onClickClose?.Invoke();
		}
	}
}
