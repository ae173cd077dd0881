/*
 * Shows a dropdown's options as pooled toggle buttons in their own button group and reports which
 * index was confirmed or that the list was cancelled. Show takes focus from whatever group held
 * it, focuses the selected entry and scrolls to it; Hide clears the buttons and hands focus back
 * to the group that was last unfocused.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Galnefen
{
    public class DropdownToggleButtonChoices : MonoBehaviour
    {
        public Action<int> onConfirmChoice;
        public Action onCancel;
        public ToggleButtonGroup buttonGroup;
        public PrefabPool buttonPool;
        public Button cancelButton;
        public ScrollToSelected scrollHelper;
        List<ToggleButton> spawnedButtons = new List<ToggleButton>();
        ToggleButtonGroup savedGroup;

        void OnEnable()
        {
            cancelButton.onClick.AddListener(OnClickCancel);
            // Losing focus counts as a cancel, the same as the cancel button.
            buttonGroup.onLoseFocus += OnClickCancel;
        }

        void OnDisable()
        {
            cancelButton.onClick.RemoveListener(OnClickCancel);
            buttonGroup.onLoseFocus -= OnClickCancel;
        }

        public void Show(string[] choices, int selectedIndex)
        {
            gameObject.SetActive(true);
            ClearChoices();
            for (int i = 0; i < choices.Length; i++)
            {
                // A copy per iteration, so each button's callback reports its own index rather
                // than the loop's final value.
                int capture = i;
                ToggleButton spawnedButton = buttonPool.Spawn<ToggleButton>();
                spawnedButton.onConfirm = () => OnConfirmChoice(capture);
                spawnedButton.gameObject.GetComponentInChildren<TMP_Text>().text = choices[i];
                spawnedButtons.Add(spawnedButton);
            }
            savedGroup = null;
            int failsafe = 0;
            // Keeps unfocusing the focused group on this nav scheme until none is left, capped at
            // 20 passes; savedGroup ends as the last one unfocused.
            while (ToggleButtonGroup.GetFocusedGroup(buttonGroup.navScheme) && failsafe < 20)
            {
                savedGroup = ToggleButtonGroup.GetFocusedGroup(buttonGroup.navScheme);
                savedGroup.LoseFocus(true);
                failsafe++;
            }
            if (failsafe >= 20)
            {
                Debug.LogError("ButtonToggleGroup infinite loop!", this);
            }
            buttonGroup.BuildSortedToggleList(buttonPool.GetComponent<RectTransform>());
            // selectedIndex must be valid here; DropdownToggleButton only calls Show with a
            // non-empty list.
            buttonGroup.Focus(spawnedButtons[selectedIndex]);

            scrollHelper.SnapTo(spawnedButtons[selectedIndex].GetComponent<RectTransform>());
        }

        public void Hide()
        {
            ClearChoices();
            gameObject.SetActive(false);
            if (savedGroup != null)
            {
                savedGroup.Focus(null);
            }
        }

        void ClearChoices()
        {
            foreach (ToggleButton b in spawnedButtons)
            {
                // Callbacks are dropped before despawning, so a despawned button no longer calls
                // OnConfirmChoice.
                b.onConfirm = null;
            }
            buttonPool.DespawnAll();
            spawnedButtons.Clear();
        }

        void OnConfirmChoice(int index)
        {
            onConfirmChoice?.Invoke(index);
        }

        void OnClickCancel()
        {
            onCancel?.Invoke();
        }
    }
}
