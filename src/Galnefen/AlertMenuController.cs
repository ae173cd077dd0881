/*
 * Shows modal alerts through an AlertMenuView and returns the player's pick as a task. Every
 * prompt sets isActive and has the view lay out its buttons, then awaits GetAlertResult.
 * GetAlertResult opens the view and polls until a choice index arrives from a button, the timer or
 * the cancel button, then closes and hides the view.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Galnefen.AssetManagement;

namespace Galnefen
{
    public class AlertMenuController : AddressableMonoBehaviour
    {
        public static bool isActive { get; private set; }
        public AlertMenuView view;
        public string defaultYes = "Yes";
        public string defaultNo = "No";
        public string defaultOk = "Ok";
        int choiceIndex;
        bool isConfirmChoice;

        void OnEnable()
        {
            view.onChoice += OnChoice;
            view.onTimerExpire += OnTimerExpire;
        }
        void OnDisable()
        {
            view.onChoice -= OnChoice;
            view.onTimerExpire -= OnTimerExpire;
        }
        /// <summary>
        /// In confirm-style prompts, cancel picks index 0. For PromptConfirm that is the decline
        /// button, and for Prompt it is the only button.
        /// </summary>
        void Update()
        {
            if (isConfirmChoice)
            {
                if (GalnefenInput.I.IsCancelButtonDown(view.buttonGroup.navScheme))
                {
                    choiceIndex = 0; //hit "No" in a confirm menu when player hits the cancel button.
                }
            }
        }

        public async Task<int> PromptOptions(string header, string content, params string[] options)
        {
            isActive = true;
            isConfirmChoice = false;
            await view.Show(header, content, options);
            return await GetAlertResult();
        }

        public async Task<bool> PromptConfirm(string header, string content, string yesOption = null, string noOption = null)
        {
            isActive = true;
            isConfirmChoice = true;
            if (yesOption == null) yesOption = defaultYes;
            if (noOption == null) noOption = defaultNo;
            // The decline option comes first, so index 0 means no and only a result of 1 returns
            // true.
            await view.Show(header, content, new string[] { noOption, yesOption });
            var result = await GetAlertResult();
            return result == 1;
        }

        public async Task<bool> PromptConfirmTimer(string header, string content, int seconds, string yesOption = null, string noOption = null)
        {
            isActive = true;
            isConfirmChoice = true;
            if (yesOption == null) yesOption = defaultYes;
            if (noOption == null) noOption = defaultNo;
            await view.Show(header, content, new string[] { noOption, yesOption });
            // Started after Show, because Show hides the timer label while resetting the view. On
            // expiry the view reports index 0, the decline option.
            view.StartTimer(seconds);
            var result = await GetAlertResult();
            return result == 1;
        }

        public async Task Prompt(string header, string content, string buttonText = null)
        {
            isActive = true;
            isConfirmChoice = true;
            if (buttonText == null) buttonText = defaultOk;
            await view.Show(header, content, new string[] { buttonText });
            await GetAlertResult();
        }

        public async Task<int> GetAlertResult()
        {
            try
            {
                await view.Open();
                // The -1 sentinel is set after Open, so any choice recorded while the view was
                // opening is overwritten and only later input ends the wait.
                choiceIndex = -1;
                await AsyncUtils.WaitUntil(() => choiceIndex != -1, this);
                await view.Close();
                view.Hide();
            }
            catch (Exception e) { AsyncUtils.HandleException(e); }
            
            // This line is also reached after a caught exception, in which case the returned index
            // may still be -1.
            isActive = false;
            return choiceIndex;
        }

        private void OnChoice(int index)
        {
            choiceIndex = index;
        }

        private void OnTimerExpire()
        {
            choiceIndex = 0; //no / default
        }
    }
}
