/*
 * Fills the alert's text fields and spawns one pooled button per option, takes focus away from the
 * menu that had it, and hands focus back on Hide. Button presses and the optional countdown report
 * back through onChoice and onTimerExpire.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Galnefen
{
    public class AlertMenuView : OpenCloseView
    {
        public Action<int> onChoice;
        public Action onTimerExpire;
        public ToggleButtonGroup buttonGroup;
        public PrefabPool buttonPool;
        public TMP_Text headerField;
        public TMP_Text contentField;
        public TMP_Text timerField;
        ToggleButtonGroup savedGroup;
        bool timerActive;

        public async Task Show(string header, string content, params string[] options)
        {
            headerField.text = await Galnefen.Localization.Localizer.GetString(header);
            contentField.text = await Galnefen.Localization.Localizer.GetString(content);
            timerField?.gameObject.SetActive(false);
            buttonPool.DespawnAll();

            int index = 0;
            foreach (string option in options)
            {
                // Each button captures its own copy of the index. Capturing index directly would
                // make every button report the final count, because index keeps changing after the
                // lambda is created.
                int saveIndex = index;
                ToggleButton button = buttonPool.Spawn<ToggleButton>();
                button.GetComponentInChildren<TMP_Text>().text = await Galnefen.Localization.Localizer.GetString(option);
                button.onConfirm = () =>
                {
                    onChoice?.Invoke(saveIndex);
                };
                button.isOn = false;
                index++;
            }
            savedGroup = null;
            // Defocuses the focused "Default" group repeatedly, at most 32 times, and keeps the
            // last one found so Hide can return focus to it.
            for(int x = 0; ToggleButtonGroup.GetFocusedGroup("Default") != null && x < 32; x++)
            {
                savedGroup = ToggleButtonGroup.GetFocusedGroup("Default");
                savedGroup.LoseFocus();
            }
            ToggleButtonGroup.RegisterPendingFocus(buttonGroup, 999999);
        }

        public void Hide()
        {
            buttonPool.DespawnAll();
            buttonGroup.LoseFocus();
            ToggleButtonGroup.UnregisterPendingFocus(buttonGroup);
            if(savedGroup != null) savedGroup.Focus(null);
        }

        /// <summary>
        /// Counts down inclusively. With 3 it shows 3, 2, 1 and 0, waiting a second after each, so
        /// onTimerExpire fires after about 4 seconds unless the alert closed first.
        /// </summary>
        public async void StartTimer(int seconds)
        {
            timerActive = true;
            timerField.gameObject.SetActive(true);
            while(seconds >= 0)
            {
                timerField.text = seconds.ToString();
                seconds--;
                try
                {
                    await AsyncUtils.WaitForSeconds(1f);
                }
                catch
                {
                    //This task waiter was canceled when the alert closed
                }
                // timerActive goes false in OnCloseStart, which ends the loop without firing the
                // expiry event.
                if(!timerActive)
                {
                    return;
                }
            }
            onTimerExpire?.Invoke();
        }

        public override void OnCloseStart()
        {
            timerActive = false; //when the alert closes, cancel the timer.
        }
    }
}
