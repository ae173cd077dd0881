/*
 * Shows the title, date and snapshot of one save, hiding all three on Awake or when given null.
 * The date comes from SaveMenuView.FormatSaveDate and stays hidden when that returns null. The
 * title is filled in only after the asynchronous name lookup finishes.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Galnefen.SaveSystem {
	public class SaveDetailsView : MonoBehaviour {
		//
		// General
		//
		[Header("General")]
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
		void Awake () {
			Clear();
		}
		//
		// Public
		//
		public virtual async void SetSave (VoSave save) {
			//
			// No new save
			//
			if (save == null) {
				Clear();
				return;
			}
			//
			// New save
			//
			this.save = save;
			titleText.gameObject.SetActive(true);
			dateText.gameObject.SetActive(true);
			snapshotImage.gameObject.SetActive(true);
			string date = SaveMenuView.FormatSaveDate(save);
			if (date != null) {
				dateText.gameObject.SetActive(true);
				dateText.text = date;
			}
			else {
				dateText.gameObject.SetActive(false);
			}
			// Blanks the title so the previous save's name is not shown while the new name is
			// awaited; a name that arrives after another save was set is dropped.
			titleText.text = "";
			string title = await SaveMenuView.FormatSaveName(save);
			if (this.save == save) titleText.text = title;
		}

		public void Clear () {
			save = null;
			titleText.gameObject.SetActive(false);
			dateText.gameObject.SetActive(false);
			snapshotImage.gameObject.SetActive(false);
		}
	}
}
