/*
 * Represents one save in the list. It forwards its button's confirm, select and deselect events as
 * onClick, onSelect and onDeselect carrying its save, and subscribes only while enabled. SetSave
 * fills the date the same way as the details view, hiding it when formatting fails, and fills the
 * title once the name lookup finishes.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Galnefen.SaveSystem {
	public class SavePanelView : MonoBehaviour {
		//
		// Admin
		//
		public Action<VoSave> onClick;
		public Action<VoSave> onSelect;
		public Action<VoSave> onDeselect;
		//
		// General
		//
		[Header("General")]
		public ToggleButton button;
		[SerializeField] protected TMP_Text titleText;
		[SerializeField] protected TMP_Text dateText;
		[SerializeField] protected Image snapshotImage;
		//
		// Properties
		//
		public VoSave save {
			get; private set;
		}
		//
		// Lifecycle
		//
		void OnEnable () {
			button.onConfirm += OnClick;
			button.onSelect += OnSelect;
			button.onDeselect += OnDeselect;
		}

		void OnDisable () {
			button.onConfirm -= OnClick;
			button.onSelect -= OnSelect;
			button.onDeselect -= OnDeselect;
		}
		//
		// Public
		//
		public virtual async void SetSave (VoSave save) {
			this.save = save;
			string date = SaveMenuView.FormatSaveDate(save);
			if (date != null) {
				dateText.gameObject.SetActive(true);
				dateText.text = date;
			}
			else {
				dateText.gameObject.SetActive(false);
			}
			// Clears a pooled panel's old title while the new name is awaited; a name that arrives
			// after the panel was given another save is dropped.
			titleText.text = "";
			string title = await SaveMenuView.FormatSaveName(save);
			if (this.save == save) titleText.text = title;
		}
		//
		// Events
		//
		void OnClick () {
			onClick?.Invoke(save);
		}
		
		void OnSelect () {
			onSelect?.Invoke(save);
		}
		
		void OnDeselect () {
			onDeselect?.Invoke(save);
		}
	}
}
