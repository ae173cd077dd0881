/*
 * Runs the load-save flow. LoadSave fetches the local saves, sorts them newest first, opens the
 * menu and waits until the player loads one or closes the menu, returning the chosen save or null.
 * A delete request from the view goes through a confirmation prompt before the save is deleted and
 * its panel is removed. Each DisableUI is paired with an EnableUI, so input disable requests stay
 * balanced around awaited transitions.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Galnefen.SaveSystem {
	public class SaveMenuController : MonoBehaviour {
		//
		// Admin
		//
		public Action<VoSave> onLoadSave;
		//
		// General
		//
		[Header("General")]
		public SaveMenuView view;
		public SaveLocation saveLocation;
		Task<VoSave> selectSaveTask;
		VoSave lastSelectedSave;
		//
		// Public
		//
		public async Task<T> LoadSave <T>() where T : VoSave, new() {
			// Concurrent callers share one pending task. The field is cleared only after the task
			// finishes or fails, so the next call opens the menu again.
			if (selectSaveTask == null) {
				this.selectSaveTask = OpenMenuAndWaitForUserToSelectSave <T>();
				try {
					VoSave save = await selectSaveTask;
					return (T) save;
				}
				finally {
					this.selectSaveTask = null;
				}
			}
			else {
				return (T) await selectSaveTask;
			}
		}
		//
		// Lifecycle
		//
		void OnEnable () {
			view.onLoadSave += OnLoadSave;
			view.onDeleteSave += OnDeleteSave;
			view.onClickClose += OnClickClose;
		}

		void OnDisable () {
			view.onLoadSave -= OnLoadSave;
			view.onDeleteSave -= OnDeleteSave;
			view.onClickClose -= OnClickClose;
		}
		//		
		// Private
		//
		async Task<VoSave> OpenMenuAndWaitForUserToSelectSave <T>() where T : VoSave, new() {
			DisableUI();
			this.lastSelectedSave = null;
			// Get loaded saves and sort them by datetime
			try {
				List<T> saves = await VoSaveSystem.I.GetAllLocalSaves<T>(saveLocation);
				saves.Sort((T a, T b) => {
					// Sorts in descending numericDatetime, so 9 comes before 5.
					return a.metadata.numericDatetime > b.metadata.numericDatetime ? -1 : a.metadata.numericDatetime < b.metadata.numericDatetime ? 1 : 0 ;
				});
				view.SetSaves(saves);
			}
			catch {
				// A failed listing gives input back before the failure reaches LoadSave's caller.
				EnableUI();
				throw;
			}
			// Open save menu
			await view.Open();
			EnableUI();
			// Wait until user selects a save to load
			while (lastSelectedSave == null && !view.isClosed) {
				await Task.Delay(1);
			}
			DisableUI();
			await view.Close();
			EnableUI();
			return lastSelectedSave;
		}
		
		void OnLoadSave (VoSave save) {
			this.lastSelectedSave = save;
			onLoadSave?.Invoke(save);
		}
		
		async void OnDeleteSave (VoSave save) {
			bool confirmed = await (await GalnefenToolbox.I.GetAlertMenu()).PromptConfirm("Delete Save?", "Are you sure you want to delete this save?");
			if (confirmed) {
				DisableUI();
				await VoSaveSystem.I.DeleteLocalSave(save, saveLocation);
				view.RemoveSave(save);
				EnableUI();
			}
		}
		
		async void OnClickClose () {
			DisableUI();
			await view.Close();
			EnableUI();
		}
		
		void EnableUI () {
			GalnefenInput.I.RemoveDisableRequest();
		}

		void DisableUI () {
			GalnefenInput.I.AddDisableRequest();
		}
	}
}
