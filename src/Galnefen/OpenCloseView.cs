/*
 * Drives a view through Opening, Open, Closing and Closed by setting the Animator's Open bool and
 * waiting for the animation to call Signal_OnAnimationComplete. Open and Close can be awaited. A
 * call made while the same transition runs joins it, while a call in the opposite direction takes
 * over and ends the other's wait without its finish hook. Subclasses hook the four On... methods,
 * and the instant variants jump straight to the end state. Disabling mid-animation settles the
 * state, and re-enabling pushes it back to the animator.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Galnefen {
    /// <summary>
    /// Basic version of OpenCloseController for simply opening and closing a menu.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class OpenCloseView : MonoBehaviour {
        private static readonly int OpenHash = Animator.StringToHash("Open");
        private static readonly int ManualTimeHash = Animator.StringToHash("ManualTime");
        public enum ViewState {
            None = 0,
            Opening,
            Open,
            Closing,
            Closed
        }

        [Galnefen.Attributes.Cached()] public Animator animator;
        public bool activateOnOpen;
        public bool deactivateOnClose;

        /// <summary>
        /// None is the state before any open or close and counts as closed in isClosedOrClosing.
        /// </summary>
        public ViewState viewState { get; private set; }
        /// <summary>
        /// Set when opening completes; PauseMenuController compares it with Time.frameCount to
        /// ignore a cancel press from the frame the view opened.
        /// </summary>
        public int openedOnFrame { get; private set; }
        public bool isOpening { get => viewState == ViewState.Opening; }
        public bool isClosing { get => viewState == ViewState.Closing; }
        public bool isAnimating { get => isOpening || isClosing; }
        public bool isOpen { get => viewState == ViewState.Open; }
        public bool isClosed { get => viewState == ViewState.Closed; }
        public bool isOpenOrOpening { get => viewState == ViewState.Open || viewState == ViewState.Opening; }
        public bool isClosedOrClosing { get => viewState == ViewState.Closed || viewState == ViewState.Closing || viewState == ViewState.None; }
        /// <summary>
        /// Cleared at the start of each transition so a signal from an earlier animation can't
        /// finish the new one.
        /// </summary>
        bool receivedSignal;
        /// <summary>
        /// Set while Open or OpenInstantly activates the GameObject, so OnEnable doesn't apply the
        /// state again in the middle of that call.
        /// </summary>
        bool skipEnableActions;

        protected virtual void Awake() {
            if (animator == null) animator = GetComponent<Animator>();
        }

        protected virtual void OnEnable() {
            // When the object is re-enabled in a settled state, the instant variants push that
            // state to the animator with ManualTime at 1 and run the hooks again.
            if (skipEnableActions) return;
            switch (viewState) {
                case ViewState.Open:
                OpenInstantly();
                break;
                case ViewState.Closed:
                CloseInstantly();
                break;
            }
        }

        protected virtual void OnDisable() {
            // A disabled object gets no animation signal, so an unfinished transition is marked
            // done here. This also ends any WaitUntilOpen or WaitUntilClosed, whose caller then
            // finds the state changed and skips its finish hook.
            switch (viewState) {
                case ViewState.Opening:
                viewState = ViewState.Open;
                break;
                case ViewState.Closing:
                viewState = ViewState.Closed;
                break;
            }
        }

        public async Task Open() {
            if (isOpen) return;
            // A second Open during opening waits for the first instead of restarting the
            // animation.
            if (isOpening) {
                await WaitUntilOpen();
                return;
            }
            OnOpenStart();

            if (activateOnOpen) {
                skipEnableActions = true;
                gameObject.SetActive(true);
                skipEnableActions = false;
            }
            viewState = ViewState.Opening;

            animator.SetBool(OpenHash, true);
            animator.SetFloat(ManualTimeHash, 0);

            receivedSignal = false;
            // Steps the just-activated animator once so it evaluates Open and ManualTime in this
            // frame.
            if (activateOnOpen) animator.Update(Time.deltaTime);
            await WaitUntilOpen();
            // Finishes only if this open wasn't overtaken: a Close started meanwhile changes the
            // state and clears receivedSignal, which ends the wait and skips OnOpenFinish.
            if (isOpening && receivedSignal) {
                viewState = ViewState.Open;
                openedOnFrame = Time.frameCount;
                OnOpenFinish();
            }
        }

        public async Task Close() {
            if (isClosed) return;
            if (isClosing) {
                await WaitUntilClosed();
                return;
            }
            OnCloseStart();
            viewState = ViewState.Closing;
            animator.SetBool(OpenHash, false);
            animator.SetFloat(ManualTimeHash, 0);
            receivedSignal = false;
            await WaitUntilClosed();
            if (isClosing && receivedSignal) {
                viewState = ViewState.Closed;
                OnCloseFinish();
                if (deactivateOnClose)
                    gameObject.SetActive(false);
            }
        }

        public async Task WaitUntilOpen() {
            if (!isOpening) return;
            try {
                // Exceptions from the wait go to AsyncUtils.HandleException rather than being
                // rethrown here, and the caller's state check runs afterwards.
                await AsyncUtils.WaitUntil(() => receivedSignal || !isOpening);
            } catch (Exception e) {
                AsyncUtils.HandleException(e);
            }
        }

        public async Task WaitUntilClosed() {
            if (!isClosing) return;
            try {
                await AsyncUtils.WaitUntil(() => receivedSignal || !isClosing);
            } catch (Exception e) {
                AsyncUtils.HandleException(e);
            }
        }

        public void OpenInstantly() {
            OnOpenStart();
            animator.SetBool(OpenHash, true);
            animator.SetFloat(ManualTimeHash, 1);
            openedOnFrame = Time.frameCount;
            viewState = ViewState.Open;
            // Activation comes after the state is set to Open, and skipEnableActions stops
            // OnEnable from calling OpenInstantly again.
            if (activateOnOpen) {
                skipEnableActions = true;
                gameObject.SetActive(true);
                skipEnableActions = false;
            }
            OnOpenFinish();
        }

        public void CloseInstantly() {
            OnCloseStart();
            animator.SetBool(OpenHash, false);
            animator.SetFloat(ManualTimeHash, 1);
            viewState = ViewState.Closed;
            if (deactivateOnClose)
                gameObject.SetActive(false);
            OnCloseFinish();
        }

        /// <summary>
        /// Override this to add behaviour that's executed before a view opens. Make sure to call base.OnOpenStart()!
        /// </summary>
        public virtual void OnOpenStart() { }

        /// <summary>
        /// Override this to add behaviour that's executed after a view opens. Make sure to call base.OnOpenFinish()!
        /// </summary>
        public virtual void OnOpenFinish() { }

        /// <summary>
        /// Override this to add behaviour that's executed before a view closes. Make sure to call base.OnCloseStart()!
        /// </summary>
        public virtual void OnCloseStart() { }

        /// <summary>
        /// Override this to add behaviour that's executed after a view closes. Make sure to call base.OnCloseFinish()!
        /// </summary>
        public virtual void OnCloseFinish() { }

        // Called in animations to finish opening/closing
        public void Signal_OnAnimationComplete() {
            receivedSignal = true;
        }
    }
}
