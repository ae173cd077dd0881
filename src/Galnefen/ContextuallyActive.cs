/*
 * Shows or hides its GameObject based on platform, input devices and screen orientation. For each
 * of three flag enums, every selected flag becomes a bool from a PlatformState or Application
 * query. The bools of one enum are joined by that enum's And/Or mode, and the three results are
 * joined by And. ActivateInContext activates the object when the result is true, and
 * DeactivateInContext when it is false. It re-evaluates on every OnEnable and on PlatformState
 * change events, which are subscribed in Awake and removed in OnDestroy, so they keep arriving
 * while the object is inactive.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Galnefen
{
    public class ContextuallyActive : MonoBehaviour
    {
        public enum ActivateMode { ActivateInContext, DeactivateInContext }

        [Flags]
        public enum PlatformContext
        {
            None = 0,
            Desktop = 1 << 0,
            Console = 1 << 1,
            Mobile = 1 << 2,
            Editor = 1 << 3,
            Tablet = 1 << 4,
            SupportsQuit = 1 << 5,
            SupportsResolutionChange = 1 << 6,
            NintendoSwitch = 1 << 7
        }
        [Flags]
        public enum InputContext
        {
            None = 0,
            KeyboardPresent = 1 << 0,
            ControllerPresent = 1 << 1,
            ControllerActive = 1 << 2,
            MousePresent = 1 << 3,
            MouseActive = 1 << 4,
            PenPresent = 1 << 5,
            PenActive = 1 << 6
        }
        [Flags]
        public enum DisplayContext
        {
            None = 0,
            IsLandscape = 1 << 0,
            IsPortrait = 1 << 1
        }

        /// <summary>
        /// And is the zero value, so it is what an unset mode field means.
        /// </summary>
        public enum ConditionMode { And, Or }

        public ActivateMode activeMode;

        public PlatformContext platformContext;
        public ConditionMode platformConditions;

        public InputContext inputContext;
        public ConditionMode inputConditions;

        public DisplayContext displayContext;
        public ConditionMode displayConditions;

        /// <summary>
        /// Event subscriptions depend on these properties and are decided once, in Awake.
        /// </summary>
        public bool watchInputState => inputContext != InputContext.None;
        public bool watchDisplayState => displayContext != DisplayContext.None;

        void Awake()
        {
            if(watchInputState)
            {
                // Platform flags have no event here; they are read only when the object is enabled
                // or another event fires.
                PlatformState.onChangeTouch += UpdateActive;
                PlatformState.onChangeGamepad += UpdateActive;
                PlatformState.onChangeMouse += UpdateActive;
                PlatformState.onChangePen += UpdateActive;
            }

            if(watchDisplayState)
            {
                PlatformState.onChangeScreenSize += UpdateActive;
            }
        }

        void OnDestroy()
        {
            if (watchInputState)
            {
                PlatformState.onChangeTouch -= UpdateActive;
                PlatformState.onChangeGamepad -= UpdateActive;
                PlatformState.onChangeMouse -= UpdateActive;
                PlatformState.onChangePen -= UpdateActive;
            }

            if (watchDisplayState)
            {
                PlatformState.onChangeScreenSize -= UpdateActive;
            }
        }

        void OnEnable()
        {
            UpdateActive();
        }

        void UpdateActive()
        {
            // For example, ControllerActive alone with DeactivateInContext hides the object while
            // a gamepad is in use and shows it again when the gamepad change event fires with
            // another device active.
            bool active = Evaluate();

            if(activeMode == ActivateMode.ActivateInContext)
            {
                // Deactivating from OnEnable or from an event is allowed; because the
                // subscriptions outlive OnDisable, a later change can bring the object back.
                gameObject.SetActive(active);
            }
            else
            {
                gameObject.SetActive(!active);
            }
        }

        public bool Evaluate()
        {
            bool isPlatformInContext = Evaluate(GetPlatformEvaluations(), platformConditions);
            bool isInputInContext = Evaluate(GetInputEvaluations(), inputConditions);
            bool isDisplayInContext = Evaluate(GetDisplayEvaluations(), displayConditions);
            return isPlatformInContext && isInputInContext && isDisplayInContext;
        }

        /// <summary>
        /// An enum with no flags selected gives an empty list and passes, so it never blocks the
        /// other two. A single flag is returned as is, whatever the mode. Desktop|Editor with Or is
        /// true whenever either query is true.
        /// </summary>
        bool Evaluate(List<bool> evaluations, ConditionMode conditionMode)
        {
            if(evaluations.Count == 0)
            {
                return true;
            }

            if(evaluations.Count == 1)
            {
                return evaluations[0];
            }

            switch (conditionMode)
            {
                case ConditionMode.And:
                    return evaluations.All(x => x == true);
                case ConditionMode.Or:
                    return evaluations.Any(x => x == true);
                default:
                    return true;
            }
        }

        List<bool> GetPlatformEvaluations()
        {
            var result = new List<bool>();
            // Enum.GetValues includes None, which HasFlag reports as set for any value, so it is
            // skipped explicitly.
            var contexts = Enum.GetValues(typeof(PlatformContext)).Cast<PlatformContext>();

            foreach(var context in contexts)
            {
                if(context == PlatformContext.None)
                {
                    continue;
                }

                if(platformContext.HasFlag(context))
                {
                    result.Add(EvaluateContext(context));
                }
            }

            return result;
        }

        List<bool> GetInputEvaluations()
        {
            var result = new List<bool>();
            var contexts = Enum.GetValues(typeof(InputContext)).Cast<InputContext>();

            foreach (var context in contexts)
            {
                if (context == InputContext.None)
                {
                    continue;
                }

                if (inputContext.HasFlag(context))
                {
                    result.Add(EvaluateContext(context));
                }
            }

            return result;
        }

        List<bool> GetDisplayEvaluations()
        {
            var result = new List<bool>();
            var contexts = Enum.GetValues(typeof(DisplayContext)).Cast<DisplayContext>();

            foreach (var context in contexts)
            {
                if (context == DisplayContext.None)
                {
                    continue;
                }

                if (displayContext.HasFlag(context))
                {
                    result.Add(EvaluateContext(context));
                }
            }

            return result;
        }

        bool EvaluateContext(PlatformContext context)
        {
            switch(context)
            {
                case PlatformContext.Desktop:
                    return PlatformState.isDesktop;
                case PlatformContext.Console:
                    return Application.isConsolePlatform;
                case PlatformContext.Mobile:
                    return Application.isMobilePlatform;
                case PlatformContext.Editor:
                    return Application.isEditor;
                case PlatformContext.Tablet:
                    return PlatformState.isTablet;
                case PlatformContext.SupportsQuit:
                    return PlatformState.supportsQuit;
                case PlatformContext.SupportsResolutionChange:
                    return PlatformState.canChangeResolution;
                case PlatformContext.NintendoSwitch:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Present flags ask whether a device exists, and Active flags ask which device is
        /// currently in use, both from PlatformState.
        /// </summary>
        bool EvaluateContext(InputContext context)
        {
            switch (context)
            {
                case InputContext.KeyboardPresent:
                    return PlatformState.hasKeyboard;
                case InputContext.ControllerPresent:
                    return PlatformState.hasGamepad;
                case InputContext.ControllerActive:
                    return PlatformState.isUsingGamepad;
                case InputContext.MousePresent:
                    return PlatformState.hasMouse;
                case InputContext.MouseActive:
                    return PlatformState.isUsingMouse;
                case InputContext.PenPresent:
                    return PlatformState.hasPen;
                case InputContext.PenActive:
                    return PlatformState.isUsingPen;
                default:
                    return false;
            }
        }

        bool EvaluateContext(DisplayContext context)
        {
            switch (context)
            {
                case DisplayContext.IsLandscape:
                    return PlatformState.isLandscape;
                case DisplayContext.IsPortrait:
                    return PlatformState.isPortrait;
                default:
                    return false;
            }
        }

        public static int GetActiveFlagCount<T>(T context) where T : Enum
        {
            var values = Enum.GetValues(typeof(T)).Cast<T>();

            // Starting at -1 offsets the zero member, which HasFlag counts as set for any value:
            // KeyboardPresent|MousePresent matches None and both flags, giving 2. This relies on T
            // having a zero member, as all three enums here do.
            var count = -1;

            foreach (var flag in values)
            {
                if (context.HasFlag(flag))
                {
                    count++;
                }
            }

            return count;
        }
    }
}
