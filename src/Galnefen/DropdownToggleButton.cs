/*
 * Turns a toggle button into a dropdown: confirming it opens the choice view with the stored list,
 * and a pick or cancel there hides the view and turns the button off. A pick also updates the
 * current index and label and raises onChoice; a cancel raises onDismissed. SetChoices must run
 * before the button is confirmed, otherwise confirming only logs a warning.
 */
using TMPro;
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Galnefen
{
    public class DropdownToggleButton : ToggleButton
    {
        public Action<int> onChoice;
        public Action onDismissed;
        public string[] choiceList { get; private set; }
        public int currentIndex { get; private set; }
        public DropdownToggleButtonChoices choiceView;
        public TMP_Text textField;

        protected override void OnEnable()
        {
            base.OnEnable();
            // Subscriptions are made only in play mode, matching the unsubscribe in OnDisable.
            if (Application.isPlaying)
            {
                if (choiceList == null)
                {
                    textField.text = "SetChoices() not called";
                }
                onConfirm += OnConfirm;
                choiceView.onConfirmChoice += OnChoiceConfirmed;
                choiceView.onCancel += OnCanceled;
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (Application.isPlaying)
            {
                onConfirm -= OnConfirm;
                choiceView.onConfirmChoice -= OnChoiceConfirmed;
                choiceView.onCancel -= OnCanceled;
            }
        }

        public void SetChoices(List<string> choices, int selectedIndex = 0)
        {
            // The list is copied, so later edits to it don't reach the button; selectedIndex must
            // be a valid index into choices.
            choiceList = choices.ToArray();
            currentIndex = selectedIndex;
            textField.text = choices[currentIndex];
        }

        void OnConfirm()
        {
            if (choiceList != null && choiceList.Length > 0)
            {
                choiceView.Show(choiceList, currentIndex);
            }
            else
            {
                Debug.LogWarning("DropdownToggleButton: No choices to show", this);
            }
        }

        void OnChoiceConfirmed(int index)
        {
            choiceView.Hide();
            isOn = false;
            currentIndex = index;
            textField.text = choiceList[currentIndex];
            onChoice?.Invoke(index);
        }

        void OnCanceled()
        {
            choiceView.Hide();
            isOn = false;
            onDismissed?.Invoke();
        }
    }
}
