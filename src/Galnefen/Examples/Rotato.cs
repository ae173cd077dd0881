/*
 * Spins an object by feeding a random sine drift, movement input, flicks and clicks into an
 * angular velocity that decays toward zero each frame. The velocity is added to accumulated angles
 * in atAngle, which are applied as Z, then right-axis, then up-axis rotations. Pointer drags set
 * the angles directly and cancel the velocity. Update does nothing while the toolbox reports
 * paused, and the menu action opens the pause menu.
 */
using UnityEngine;

namespace Galnefen.Examples
{
    public class Rotato : MonoBehaviour
    {
        public float baseSpeed = 1f;
        public float inputSpeed = 1f;
        public float flickSpeed = 10f;
        public float decel = 1f;
        public float dragSensitivity = 1f;

        public string moveAction = "Player/Move";
        public string action1Action = "Player/Action1";
        public string action2Action = "Player/Action2";
        public string menuAction = "UI/Cancel";

        private Vector3 vel = new Vector3();
        private Vector3 offset, atAngle;

        void Awake()
        {
            // Starts rolled 180 degrees about Z; the random offsets give each axis its own phase
            // so the drift differs per axis and per instance.
            atAngle = new Vector3(0, 0, 180);
            offset.x = Random.Range(0f, 100f);
            offset.y = Random.Range(0f, 100f);
            offset.z = Random.Range(0f, 100f);
        }

        void OnEnable()
        {
            GalnefenInput.I.onFlick += OnFlick;
            GalnefenInput.I.onRightClick += OnRightClick;
        }

        void OnDisable()
        {
            GalnefenInput.I.onFlick -= OnFlick;
            GalnefenInput.I.onRightClick -= OnRightClick;
        }

        void OnFlick(GalnefenInput.Flick flick)
        {
            var dir = (Vector3)flick.normalizedDir;
            // Y is negated here, as it is for move input and drags, so all sources share one
            // vertical sign.
            dir.y *= -1;
            vel += dir * flickSpeed;
        }

        void OnRightClick(Vector2 screenPosition)
        {
            // Adds 1000 to every axis. With decel 1 the magnitude of about 1732 shrinks by only 1
            // per second.
            vel += Vector3.one * 1000;
        }

        void Update()
        {
            if (GalnefenToolbox.I.isPaused)
            {
                return;
            }
            
            // Movement using the input system
            var moveVector = GalnefenInput.I.GetActionVector(moveAction);
            moveVector.y *= -1;
            vel += (Vector3)moveVector * inputSpeed;

            // Base movement
            vel += new Vector3(VoHelp.SinWave(Time.time + offset.x) * 2f - 1,
                VoHelp.SinWave(Time.time + offset.y) * 2f - 1,
                VoHelp.SinWave(Time.time + offset.z) * 2f - 1) * baseSpeed;

            // atAngle is in degrees, as AngleAxis expects, so vel is in degrees per second.
            atAngle += vel * Time.deltaTime;
            // MoveTowards shrinks the velocity's length by decel per second without overshooting
            // zero.
            vel = Vector3.MoveTowards(vel, Vector3.zero, decel * Time.deltaTime);

            // While dragging, the pointer delta moves the angles directly and the velocity is
            // cleared.
            if (GalnefenInput.I.hasActivePointer && GalnefenInput.I.isDragging)
            {
                var drag = GalnefenInput.I.currentPointer.Value.delta;
                atAngle.x += drag.x * dragSensitivity;
                atAngle.y -= drag.y * dragSensitivity;
                vel = Vector3.zero;
            }

            if (GalnefenInput.I.IsActionTriggered(action1Action))
            {
                vel += Vector3.one * 1000;
            }

            if (GalnefenInput.I.IsActionTriggered(action2Action))
            {
                vel = Vector3.zero;
            }

            // The rotation order fixes how the axes combine: Z outermost, then X about right, then
            // Y about up.
            transform.rotation = Quaternion.AngleAxis(atAngle.z, Vector3.forward)
                               * Quaternion.AngleAxis(atAngle.y, Vector3.right)
                               * Quaternion.AngleAxis(atAngle.x, Vector3.up);

            // Pause is not awaited, so Update carries on; later frames are skipped only once the
            // toolbox reports paused.
            if (GalnefenInput.I.IsActionTriggered(menuAction))
            {
                Pause();
            }
        }

        async void Pause()
        {
            var menu = await GalnefenToolbox.I.GetPauseMenu();
            await menu.ResolvePause(true);
        }
    }
}
