/*
 * Builds the list of save panels from a prefab pool and tracks which save is selected, turning
 * panel events into onClickSave, onSelectSave and onDeselectSave callbacks. The no-saves text is
 * shown whenever the panel list becomes empty. Saves are matched by reference, so RemoveSave needs
 * the same VoSave instance that was added.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Galnefen.SaveSystem {
	public class SaveListView : MonoBehaviour {
		//
		// Admin
		//
		public Action<VoSave> onClickSave;
		public Action<VoSave> onSelectSave;
		public Action onDeselectSave;
		//
		// General
		//
		[Header("General")]
		public ToggleButtonGroup buttonGroup;
		[SerializeField] TMP_Text noSavesText;
		[SerializeField] Transform savesContainer;
		[SerializeField] PrefabPool savePanelPool;
		VoSave selectedSave;
		List<SavePanelView> panels = new List<SavePanelView>();
		bool hasRemovedPlaceholderPanels;
		//
		// Public
		//
		public void AddSave (VoSave save) {
			SavePanelView panel = savePanelPool.Spawn<SavePanelView>();
			panel.transform.SetParent(savesContainer);
			panel.button.group = buttonGroup;
			panel.SetSave(save);
			panel.onClick = OnClickSave;
			panel.onSelect = OnSelectSave;
			panel.onDeselect = OnDeselectSave;
			panels.Add(panel);
			noSavesText.gameObject.SetActive(false);
		}
		
		public bool RemoveSave (VoSave save) {
			if (save == selectedSave) {
				selectedSave = null;
				onDeselectSave?.Invoke();
			}
			for (int i = 0; i < panels.Count; i++) {
				if (panels[i].save == save) {
					savePanelPool.Despawn(panels[i]);
					panels.RemoveAt(i);
					noSavesText.gameObject.SetActive(panels.Count == 0);
					return true;
				}
			}
			return false;
		}

		public void SetSaves (IEnumerable<VoSave> saves) {
			if (selectedSave != null) {
				selectedSave = null;
				onDeselectSave?.Invoke();
			}
			// The first call destroys every child already in the container, such as panels placed
			// in the scene, before any pooled panel is spawned there. Later calls rely on
			// DespawnAll alone.
			if (!hasRemovedPlaceholderPanels) {
				foreach (Transform t in savesContainer) {
					Destroy(t.gameObject);
				}
				this.hasRemovedPlaceholderPanels = true;
			}
			panels.Clear();
			savePanelPool.DespawnAll();
			foreach (VoSave save in saves) {
				AddSave(save);
			}
			noSavesText.gameObject.SetActive(panels.Count == 0);
		}
		//
		// Private
		//
		void OnClickSave (VoSave save) {
			// A click selects the save only if it is new, but onClickSave fires on every click,
			// including repeat clicks on the save already selected.
			if (selectedSave != save) {
				selectedSave = save;
				onSelectSave?.Invoke(save);
			}
			onClickSave?.Invoke(save);
		}

		void OnSelectSave (VoSave save) {
			if (selectedSave != save) {
				selectedSave = save;
				onSelectSave?.Invoke(save);
			}
		}
		
		void OnDeselectSave (VoSave save) {
			if (save == selectedSave) {
				selectedSave = null;
				onDeselectSave?.Invoke();
			}
		}
	}
}
