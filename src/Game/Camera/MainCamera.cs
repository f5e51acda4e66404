/*
 * Keeps the main camera looking down at a point on the sea surface at a set distance, and moves,
 * rotates and zooms it either at once or as DOTween tweens. Every placement ends by setting the
 * position to that look point minus forward times `CameraParams._distance.z`, so the look point,
 * direction and distance in `MyCameraParams` are shared state that all paths read and write. Each
 * spring motion keeps a flag and a tween; the immediate calls kill any running spring of the same
 * kind first. A separate pitch rotation is started by `MainCameraRotateAroundPoint` and driven
 * frame by frame from `Update`, optionally easing the look point and distance along with it.
 * Fitting helpers place the camera so a set of points fills a viewport, and the shake helpers
 * return their duration.
 */
using UnityEngine;
using Telnenex.SailCraft.Camera;
using DG.Tweening;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Game.Camera {
    /// <summary>
    /// Tips:
    /// 1. 如果需要弹性（spring）移动摄像机，必须注意，此时要禁止玩家输入对Move/Rotate的调用
    /// </summary>
    public class MainCamera : MonoBehaviour {
        /// <summary>
        /// Pitch limits in degrees, measured in `MainCameraRotateAroundPoint` and `Update` as the
        /// angle between the camera's forward and the horizontal direction from the camera toward
        /// the look point.
        /// </summary>
        public const int Rotate_Angle_Max = 85;
        public const int Rotate_Angle_Min = 50;

        /// <summary>
        /// Filled lazily by the `CameraParams` getter from a component on the same object. Its
        /// `_distance.x` and `_distance.y` act as the zoom minimum and maximum (see the clamp in
        /// the private `SpringZoom`), and `_distance.z` is the current distance.
        /// </summary>
        private Telnenex.SailCraft.Camera.MyCameraParams mCameraParams;
        private UnityEngine.Camera mCamera;

        /// <summary>
        /// The flag and the tween together gate `StopSpringMove`, which acts only when the flag is
        /// set and the tween exists and is not complete.
        /// </summary>
        private bool mBeingSpringMove = false;
        private Tween mSpringMoveTween = null;

        private bool mBeingSpringRotate = false;
        private Tween mSpringRotationTween = null;

        /// <summary>
        /// 值quad 滑动屏幕有多大距离, distance就变化多少  (先改为0.05把，滑5个像素大概改变0.25米的距离)
        /// </summary>
        private const float ZOOM_FACTOR = 0.05f;
        private bool mBeingSpringZoom = false;
        private Tween mSpringZoomTween = null;
        public delegate void SpringZoomEndCabllback();
        /// <summary>
        /// Set only by the public `SpringZoom` overload. `SpringZoomEnd` runs it once and clears
        /// it.
        /// </summary>
        private SpringZoomEndCabllback mSpringZoomEndCallback = null;

        public delegate void CameraRotateCompleteCallBack();

        public enum MainCameraRotateStatus
        {
            None = 1,
            Clockwise,
            Counterclockwise,
        }

        /// <summary>
        /// Horizontal rotation axis for the pitch rotation: up × (camera position − look point), so
        /// it is perpendicular to both the vertical and the horizontal offset.
        /// </summary>
        Vector3 mAxis;

        /// <summary>
        /// up × `mAxis`, which works out to the negated horizontal part of the camera offset. It is
        /// the flat direction from the camera toward the look point, so its angle to forward is the
        /// camera's pitch.
        /// </summary>
        Vector3 mBaseSide;

        /// <summary>
        /// Degrees per second, since `Update` multiplies it by `Time.deltaTime`. Its sign picks
        /// which pitch limit `MainCameraRotateAroundPoint` measures against.
        /// </summary>
        float mRotateAngle;

        bool mChangeLookAt;
        Vector3 mTargetLookAt;

        bool mChangeDistance;
        float mTargetDistance;


        private MainCameraRotateStatus mMainCameraRotateStatus = MainCameraRotateStatus.None;
        public CameraRotateCompleteCallBack cameraCompleteCallBack;
        /// <summary>
        /// Seconds left over which `Update` spreads the look-point and distance change. At zero, no
        /// further easing is applied.
        /// </summary>
        private float mRotateTime = 1.0f;

        /// <summary>
        /// Per-axis shake strength in world units. The slight, mild and heavy sets differ only in
        /// strength and duration.
        /// </summary>
        Vector3 ShakeSlightlyStrength = new Vector3(0.2f, 0.2f, 0.2f);
        public const float SHAKE_SLIGHTLY_DURATION = 0.2f;
        private const int SHAKE_SLIGHTLY_RANDOMNESS = 90;
        private const int SHAKE_SLIGHTLY_VIBRATO = 100;

        Vector3 ShakeMildlyStrength = new Vector3(0.5f, 0.5f, 0.5f);
        public const float SHAKE_MILDLY_DURATION = 0.5f;
        public const int SHAKE_MILDLY_RANDOMNESS = 90;
        public const int SHAKE_MILDLY_VIBRATO = 100;

        Vector3 ShakeHeavilyStrength = new Vector3(0.8f, 0.8f, 0.8f);
        public const float SHAKE_HEAVILY_DURATION = 0.5f;
        public const int SHAKE_HEAVILY_RANDOMNESS = 90;
        public const int SHAKE_HEAVILY_VIBRATO = 100;

        /// <summary>
        /// Points slot 0 of the `ScreenRaycaster` on the "UserInput" object at the main camera. It
        /// is skipped silently if either one is absent.
        /// </summary>
        void Start() {
            GameObject userInput = GameObject.Find("UserInput");
            if (userInput != null) {
                ScreenRaycaster screenRaycaster = userInput.GetComponent<ScreenRaycaster>();
                if (screenRaycaster != null) {
                    screenRaycaster.Cameras.SetValue(UnityEngine.Camera.main, 0);
                }
            }

            // scene 跳转的时候，不要销毁相机
            DontDestroyOnLoad(this);
        }

        /// <summary>
        /// Looks the component up once and reuses it. It returns null if the object has none.
        /// </summary>
        public Telnenex.SailCraft.Camera.MyCameraParams CameraParams {
            get {
                if (this.mCameraParams == null) {
                    this.mCameraParams = this.transform.GetComponent<Telnenex.SailCraft.Camera.MyCameraParams>();
                }
                return this.mCameraParams;
            }
        }

        private UnityEngine.Camera Camera {
            get {
                if (this.mCamera == null) {
                    this.mCamera = this.transform.GetComponent<UnityEngine.Camera>();
                }
                return this.mCamera;
            }
        }

        #region Camera movement
        public bool BeingSpringMove {
            get {
                return this.mBeingSpringMove;
            }
        }

        /// <summary>
        /// 非弹性(immediate)的，摄像机移动
        /// 1. 摄像机最上左角(0, 3.608F, 0.337F)拖动到最中间(520.76, 3.608F, -44.85F)，如果frame速度很快，会出现闪烁，所以考虑将这个转换为弹性移动SpringMove
        /// </summary>
        /// <param name="delta"></param>
        public void Move(Vector3 delta) {
            // Any running spring move is killed where it stands (not completed), so this immediate
            // move starts from the camera's current placement.
            this.StopSpringMove(false);
            this.mBeingSpringMove = false;
            // Moves stay in the horizontal plane, so the look point keeps its height on the sea
            // surface.
            delta.y = 0;

            Telnenex.SailCraft.Camera.MyCameraParams cameraParams = this.CameraParams;
            // The start point is recomputed from the current view rather than read from `_lookAt`,
            // and it is then passed through `ValidLookAt`.
            Vector3 lookAt = Utils.Utils.GetMainCameraLookAtPointOnSeaSurface();
            lookAt += delta;
            cameraParams._lookAt = lookAt;
            cameraParams.ValidLookAt();
            // The camera backs off along its own forward by the distance. For example, a look
            // point (10, 0, 15), forward (0, −0.8, 0.6) and distance 25 give position (10, 20, 0).
            this.transform.position = cameraParams._lookAt - this.transform.forward * cameraParams._distance.z;
        }

        /// <summary>
        /// Uses `SHAKE_MILDLY_DURATION` (0.5 s) as the spring time.
        /// </summary>
        public void SpringMove(Vector3 delta) {
            this.mBeingSpringMove = true;
            this.SpringMove(delta, MainCamera.SHAKE_MILDLY_DURATION);
        }

        public void SpringMove(Vector3 delta, float time) {
            this.mBeingSpringMove = true;
            delta.y = 0;
            Vector3 lookAt = Utils.Utils.GetMainCameraLookAtPointOnSeaSurface();
            // Tweens the look point from its current value to that value plus the delta with
            // OutCubic easing. Each step is handed to `SpringMoveUpdate`, and `SpringMoveEnd`
            // clears the state when it finishes.
            this.mSpringMoveTween = DOTween.To(() => lookAt, this.SpringMoveUpdate, lookAt + delta, time)
                .SetEase(Ease.OutCubic)
                .OnComplete(this.SpringMoveEnd);
        }

        /// <summary>
        /// Applies one tweened look point: it validates the point and rebuilds the position along
        /// the current forward at the current distance.
        /// </summary>
        void SpringMoveUpdate(Vector3 val) {
            Telnenex.SailCraft.Camera.MyCameraParams cameraParams = this.CameraParams;
            cameraParams._lookAt = val;
            cameraParams.ValidLookAt();
            this.transform.position = cameraParams._lookAt - this.transform.forward * cameraParams._distance.z;
        }

        void SpringMoveEnd() {
            this.mBeingSpringMove = false;
            this.mSpringMoveTween = null;
        }

        /// <summary>
        /// Passing `complete` true makes DOTween jump the tween to its end value before killing it,
        /// which also runs its OnComplete.
        /// </summary>
        public void StopSpringMove(bool complete = false) {
            if (this.mBeingSpringMove
                && this.mSpringMoveTween != null
                && !this.mSpringMoveTween.IsComplete()) {
                this.mSpringMoveTween.Kill(complete);
                this.mSpringMoveTween = null;
                this.mBeingSpringMove = false;
            }
        }

        /// <summary>
        /// The delta is taken from the stored `_lookAt`, while `SpringMove` starts from the
        /// recomputed sea-surface point, so the end point is the start point plus this delta.
        /// </summary>
        public void SpringMoveTo(Vector3 to, float time) {
            Vector3 delta = to - this.CameraParams._lookAt;
            this.SpringMove(delta, time);
        }

        // 注意：这个lookAt， 尽量少用！！！
        // 有时候，当前lookat就是你需要的（自己动画，自己移动），就别用这个接口了
        public void LookAt(Vector3 position, bool spring = false) {
            // The position is turned into a delta from the stored `_lookAt`, then moved
            // immediately or sprung over the default 0.5 s.
            Vector3 delta = position - this.CameraParams._lookAt;
            if (spring) {
                this.SpringMove(delta);
            } else {
                this.Move(delta);
            }
        }

        #endregion

        #region Camera Rotation
        public bool BeingSpringRotate {
            get {
                return this.mBeingSpringRotate;
            }
        }

        public void Rotate(float angleDegree) {
            this.StopSpringRotate(false);
            this.mBeingSpringRotate = false;

            Vector3 lookAt = Utils.Utils.GetMainCameraLookAtPointOnSeaSurface();
            // Orbits the camera about the vertical through the look point, which changes its yaw
            // only. The new forward is then stored as `_dir`.
            this.transform.RotateAround(lookAt, Vector3.up, angleDegree);
            CameraParams._dir = transform.forward;
            // 角度变化之后，更新LookAt, LookAt是视线与海平面的交点（当然，current lookAt就是视线与海平面的交点啊）
            this.Move(Vector3.zero);
        }

        public void SpringRotate(float angleDegree) {
            LoggerSingleton<AppLogger>.Info("SpringRotate:" + angleDegree);
            this.StopSpringRotate(false);
            this.mBeingSpringRotate = true;

            Telnenex.SailCraft.Camera.MyCameraParams cameraParams = this.CameraParams;
            // Tweens the value from the given angle down to 0 over 0.5 s. Each update rotates by
            // the current tweened value, so the frames apply a run of shrinking yaw steps rather
            // than one total angle.
            mSpringRotationTween = DOTween.To(this.SpringRotateUpdate, angleDegree, 0, 0.5f).SetEase(Ease.OutCubic).OnComplete(this.SpringRotateEnd);
        }

        void SpringRotateUpdate(float angleDegree) {
            LoggerSingleton<AppLogger>.Info("SpringRotateUpdate {0}", angleDegree);
            Vector3 lookAt = Utils.Utils.GetMainCameraLookAtPointOnSeaSurface();
            // Rotation is about the look point freshly recomputed on every frame.
            this.transform.RotateAround(lookAt, Vector3.up, angleDegree);
            CameraParams._dir = transform.forward;
            // `Move` kills any active spring move, so a spring rotate in progress also cancels a
            // spring move.
            this.Move(Vector3.zero);
        }

        /// <summary>
        /// Same guard as `StopSpringMove`; the flag is cleared only when a live tween is actually
        /// killed.
        /// </summary>
        public void StopSpringRotate(bool complete = false) {
            LoggerSingleton<AppLogger>.Info("StopSpringRotate");
            if (this.mBeingSpringRotate
                && this.mSpringRotationTween != null
                && !this.mSpringRotationTween.IsComplete()) {
                this.mBeingSpringRotate = false;
                this.mSpringRotationTween.Kill(complete);
                this.mSpringRotationTween = null;
            }
        }

        void SpringRotateEnd() {
            LoggerSingleton<AppLogger>.Info("SpringRotEnd");
            this.mBeingSpringRotate = false;
        }

        #endregion

        #region Camera Zoom

        public bool BeingSpringZoom {
            get {
                return this.mBeingSpringZoom;
            }
        }

        /// <summary>
        /// The distance changes by delta × `ZOOM_FACTOR`. For example, a delta of 100 pulls the
        /// camera in by 5 units, before the distance is passed through `ValidDisatance`.
        /// </summary>
        public void Zoom(float delta) {
            this.StopSpringZoom();
            this.mBeingSpringZoom = false;
            CameraParams._distance.z -= delta * ZOOM_FACTOR;
            CameraParams.ValidDisatance();

            Vector3 lookAtPoint = Utils.Utils.GetMainCameraLookAtPointOnSeaSurface();
            this.transform.position = lookAtPoint - this.transform.forward * CameraParams._distance.z;
        }

        public void SpringZoom(float delta, float duration, SpringZoomEndCabllback zoomEndCallback, Ease ease = Ease.InOutCubic) {
            mSpringZoomEndCallback = zoomEndCallback;
            float from = this.CameraParams._distance.z;
            // Same scaling as `Zoom`: the target is the current distance minus delta × 0.05.
            float to = this.CameraParams._distance.z - delta * ZOOM_FACTOR;
            this.SpringZoom(from, to, duration, ease);
        }

        private void SpringZoom(float from, float to, float duration, Ease ease = Ease.OutCubic) {
            this.StopSpringZoom();
            // Clamps the target to the range [`_distance.x`, `_distance.y`]. For example, with the
            // range [10, 60], a target of 70 becomes 60.
            to = Mathf.Min(Mathf.Max(to, this.CameraParams._distance.x), this.CameraParams._distance.y);

            this.mBeingSpringZoom = true;
            this.mSpringZoomTween = DOTween.To(this.SpringZoomUpdate, from, to, duration)
                .SetEase(ease)
                .OnComplete(this.SpringZoomEnd);
        }

        /// <summary>
        /// 如果camera zoom distance小于最小的distance, 那么camera zoom会视觉变动很奇怪
        /// 比如一个超小海岛+海岛旁边的一个夹板 = 几个超小岛
        /// 可以考虑如果是夹板，就精确定位摄像机距离（不会有小的distance）。
        /// </summary>
        /// <param name="spring"></param>
        public void SpringZoomIfDistanceInvalid(bool spring = true) {
            // Anything at or within 3 units of the zoom minimum counts as too close and is pushed
            // out to exactly minimum + 3.
            float minDistance = this.CameraParams._distance.x + 3f;
            if (this.CameraParams._distance.z <= minDistance) {
                this.StopSpringZoom();

                if (spring) {
                    this.SpringZoom(this.CameraParams._distance.z, minDistance, 0.5f, Ease.OutCubic);
                } else {
                    // Zoom subtracts delta × 0.05, so this delta is divided by ZOOM_FACTOR the
                    // way AutoAjustCameraDistance does.
                    this.Zoom((this.CameraParams._distance.z - minDistance) / ZOOM_FACTOR);
                }
            }
        }

        /// <summary>
        /// Repositions from the stored `_lookAt`, not the recomputed sea point that `Zoom` uses.
        /// </summary>
        void SpringZoomUpdate(float val) {
            CameraParams._distance.z = val;
            CameraParams.ValidDisatance();
            this.transform.position = CameraParams._lookAt - this.transform.forward * CameraParams._distance.z;
        }

        void SpringZoomEnd() {
            this.mBeingSpringZoom = false;
            if (mSpringZoomEndCallback != null) {
                mSpringZoomEndCallback();
            }
            // Cleared after the call, so a callback runs at most once.
            mSpringZoomEndCallback = null;
        }

        public void StopSpringZoom() {
            if (this.mBeingSpringZoom
               && this.mSpringZoomTween != null
               && !this.mSpringZoomTween.IsComplete()) {
                this.mSpringZoomTween.Kill();
                this.mSpringZoomTween = null;
            }
        }
        #endregion


        /// <summary>
        /// * 结合spring zoom/spring move的quality功能，可以将camera 视口内的物体，都弹性的显示在 合适的位置以及合适的大小。
        /// * zoom spring: 类似弹簧减震，弹性调整摄像机distance，将视口内物体，显示在合适的大小
        /// * move spring: 类似弹簧减震，弹性调整摄像机的position，将视口内物体，显示在合适的位置上（比如居中）
        /// 
        /// 使用时参见：
        /// * MapEditPage.PlaceShip()的使用
        /// </summary>
        /// <param name="viewPort"></param>
        /// <param name="points"></param>
        public void AutoAjustCameraDistance(Rect viewPort, Vector3[] points, float minDistance, bool spring = false, float duration = 3f, Ease ease = Ease.InOutCubic, SpringZoomEndCabllback onEndCallback = null) {
            if (spring) {
                // This immediate `Zoom` receives (current − max) without dividing by
                // `ZOOM_FACTOR`, so it shifts the distance toward the maximum by 5% of the gap
                // before the fit below reads `Camera.main`.
                this.Zoom(this.CameraParams._distance.z - this.CameraParams._distance.y);
            }

            // step1: 求调整后的摄像机位置
            Vector3 newCameraPosition = CameraTools.GetAdjustCameraPositionAccurate(UnityEngine.Camera.main, viewPort, points);

            // step2: 矫正摄像机位置，使其保持摄像机方向不变，并得到distance
            Vector3 lookAt;
            // Projects the fitted position along `_dir` down to y = 0. For example, position (10,
            // 20, 0) and dir (0, −0.8, 0.6) give t = −25 and look point (10, 0, 15), at distance
            // 25.
            float t = (newCameraPosition.y / this.CameraParams._dir.y);
            lookAt.x = newCameraPosition.x - this.CameraParams._dir.x * t;
            lookAt.z = newCameraPosition.z - this.CameraParams._dir.z * t;
            lookAt.y = 0;

            float distance = Vector3.Distance(newCameraPosition, lookAt);

            // step3: 如果distance小于某minDistance（比如夹板的最小距离, 需要设置），则进一步的矫正摄像机位置和distance
            float restrictDistance = Mathf.Max(minDistance, (this.CameraParams._distance.x + 3.0f));  // 参考GetAdjustCameraPosition()的distance矫正算法
            if (distance <= restrictDistance) {
                // 1. 将摄像机的distance矫正到minDistance （不重新计算了，其实也可以）
                distance = restrictDistance;
            }

            // step4: zoom model：web spring or immmediate
            if (spring) {
                // Dividing by `ZOOM_FACTOR` cancels the scaling inside `SpringZoom`, so the tween
                // ends at `distance` (subject to the max/min clamp). The callback runs at the end.
                this.SpringZoom((this.CameraParams._distance.z - distance) / ZOOM_FACTOR, duration, onEndCallback, ease);
            } else {

                this.Zoom((this.CameraParams._distance.z - distance) / ZOOM_FACTOR);
            }
        }

        /// <summary>
        /// 根据points信息，调整摄像机位置
        /// 1. function：将视口内物体，显示在合适的位置上（比如居中）
        /// 
        /// 目前配合AutoAjustCameraDistance一起使用时，使用的场合有：
        /// * MapEditPage.PlaceShip()的使用
        /// </summary>
        /// <param name="viewPort"></param>
        /// <param name="points"></param>
        public void AutoAdjustCameraPosition(Rect viewPort, Vector3[] points, float minDistance) {
            // Unlike `AutoAjustCameraDistance`, this method sets the look point and the distance
            // together and places the camera at once.
            this.StopSpringMove(false);
            this.mBeingSpringMove = false;

            // step1: 求调整后的摄像机位置
            Vector3 newCameraPosition = CameraTools.GetAdjustCameraPositionAccurate(UnityEngine.Camera.main, viewPort, points);

            // step2: 矫正摄像机位置和distance，使其保持摄像机方向不变，
            float t = (newCameraPosition.y / this.CameraParams._dir.y);
            // Same projection as step 2 of `AutoAjustCameraDistance`, written straight into
            // `_lookAt`. Its y is left unchanged.
            this.CameraParams._lookAt.x = newCameraPosition.x - this.CameraParams._dir.x * t;
            this.CameraParams._lookAt.z = newCameraPosition.z - this.CameraParams._dir.z * t;
            this.CameraParams._distance.z = Vector3.Distance(newCameraPosition, CameraParams._lookAt);
            this.CameraParams.ValidLookAt();

            // step3. 如果distance小于某minDistance（比如对夹板视觉太近），则进一步的矫正distance
            float restrictDistance = Mathf.Max(minDistance, (CameraParams._distance.x + 3.0f));
            if (CameraParams._distance.z <= restrictDistance) {
                CameraParams._distance.z = restrictDistance;
            }

            // step4: 最后调节相机的position
            this.transform.position = CameraParams._lookAt - this.transform.forward * CameraParams._distance.z;
        }

        public void OnDrawGizmosSelected() {
            Vector3[] corners;
            // Draws the four corners in order as a closed outline, only when
            // `CameraTools.GetPlaneCorners` reports success for the horizontal plane through the
            // origin.
            if (CameraTools.GetPlaneCorners(Vector3.up, Vector3.zero, UnityEngine.Camera.main, out corners)) {
                Gizmos.DrawLine(corners[0], corners[1]);
                Gizmos.DrawLine(corners[1], corners[2]);
                Gizmos.DrawLine(corners[2], corners[3]);
                Gizmos.DrawLine(corners[3], corners[0]);
            }
        }

        /// <summary>
        /// Returns the shake length so callers can wait for it. The final true makes the shake fade
        /// out.
        /// </summary>
        public float ShakeSlightly() {
            this.Camera.DOShakePosition(SHAKE_SLIGHTLY_DURATION, ShakeSlightlyStrength, SHAKE_SLIGHTLY_VIBRATO, SHAKE_SLIGHTLY_RANDOMNESS, true);
            return SHAKE_SLIGHTLY_DURATION;
        }

        public float ShakeMildly() {
            this.Camera.DOShakePosition(SHAKE_MILDLY_DURATION, ShakeMildlyStrength, SHAKE_MILDLY_VIBRATO, SHAKE_MILDLY_RANDOMNESS, true);
            return SHAKE_MILDLY_DURATION;
        }

        public float ShakeHeavily() {
            this.Camera.DOShakePosition(SHAKE_HEAVILY_DURATION, ShakeHeavilyStrength, SHAKE_HEAVILY_VIBRATO, SHAKE_HEAVILY_RANDOMNESS, true);
            return SHAKE_HEAVILY_DURATION;
        }

        //回调的时候可以放点东西进去
        public void MainCameraRotateAroundPoint(float angle, CameraRotateCompleteCallBack cb, MainCameraRotateStatus status, bool changeLookAt , Vector3 targetLookAt , bool changeDistance = false, float distance = 0) {
            // `float.Epsilon` is the smallest positive float, so only a zero angle takes this
            // path. The callback then runs at once and nothing is scheduled.
            if (Mathf.Abs(angle) < float.Epsilon)
            {
                if (cb != null)
                {
                    cb();
                }
                return;
            }

            // Reads `Camera.main`'s `localPosition` and the stored `_lookAt`. The axes are fixed
            // here and are not updated while `Update` rotates.
            mAxis = Vector3.Cross(Vector3.up, UnityEngine.Camera.main.transform.localPosition - CameraParams._lookAt);   
            mBaseSide = Vector3.Cross(Vector3.up, mAxis);
            // This is the current pitch in degrees. If it is already at the limit the angle's sign
            // heads toward, the callback runs and no rotation starts.
            float baseMoveAngle = Vector3.Angle(mBaseSide, UnityEngine.Camera.main.transform.forward);

            if (angle > 0)
            {
                if (baseMoveAngle <= Rotate_Angle_Min)
                {
                    if (cb != null)
                    {
                        cb();
                    }
                    return;
                }
                // Time for the pitch to reach the minimum at |angle| degrees per second. For
                // example, a pitch of 70 with an angle of 40 gives (70 − 50) / 40 = 0.5 s.
                mRotateTime = (baseMoveAngle - Rotate_Angle_Min) / Mathf.Abs(angle);
            }
            else
            {
                if (baseMoveAngle >= Rotate_Angle_Max)
                {
                    if (cb != null)
                    {
                        cb();
                    }
                    return;
                }
                mRotateTime = (Rotate_Angle_Max - baseMoveAngle) / Mathf.Abs(angle);
            }
            

            // Setting the status to anything other than `None` is what makes `Update` start
            // rotating on the next frame.
            cameraCompleteCallBack = cb;
            mRotateAngle = angle;
            mMainCameraRotateStatus = status;

            mChangeLookAt = changeLookAt;
            mTargetLookAt = targetLookAt;

            mChangeDistance = changeDistance;
            mTargetDistance = distance;
          
        }

        void Update()
        {
            if (mMainCameraRotateStatus != MainCameraRotateStatus.None)
            {
                // Each frame re-measures the pitch against the fixed `mBaseSide`. Clockwise stops
                // at or above the maximum and Counterclockwise at or below the minimum, regardless
                // of the angle's sign.
                float angle = Vector3.Angle( UnityEngine.Camera.main.transform.forward, mBaseSide);
                if (angle >= Rotate_Angle_Max && mMainCameraRotateStatus == MainCameraRotateStatus.Clockwise)
                {
                    // The callback is checked for null here, since
                    // MainCameraRotateAroundPoint allows a null cb.
                    if (cameraCompleteCallBack != null) cameraCompleteCallBack();
                    mMainCameraRotateStatus = MainCameraRotateStatus.None;
                    return;
                }

                if (angle <= Rotate_Angle_Min && mMainCameraRotateStatus == MainCameraRotateStatus.Counterclockwise)
                {
                    if (cameraCompleteCallBack != null) cameraCompleteCallBack();
                    mMainCameraRotateStatus = MainCameraRotateStatus.None;
                    return;
                }

                // Rotates `Camera.main` (not necessarily this object) about `_lookAt` by this
                // frame's share of the angular speed.
                UnityEngine.Camera.main.transform.RotateAround(CameraParams._lookAt, mAxis, mRotateAngle * Time.deltaTime);

                if(mRotateTime > 0)
                {
                    // On the frame where the remaining time is used up, the whole remaining
                    // look-point and distance gap is applied, so the targets are hit exactly.
                    if(mRotateTime <= Time.deltaTime)
                    {   
                        if(mChangeLookAt)
                        {
                            Move(mTargetLookAt - CameraParams._lookAt);
                        }
                        if (mChangeDistance)
                        {
                            Zoom((CameraParams._distance.z - mTargetDistance) / ZOOM_FACTOR);
                        }

                        mRotateTime = 0;
                    }
                    else
                    {
                        if (mChangeLookAt)
                        {
                            // Moves by the fraction of the remaining gap that this frame is of the
                            // remaining time. For example, 0.1 s of 0.5 s left moves 20% of the
                            // gap, which lands on the target when the time expires.
                            Move((mTargetLookAt - CameraParams._lookAt) * (Time.deltaTime / mRotateTime));
                        }
                        if (mChangeDistance)
                        {
                            // The distance gap is divided by `ZOOM_FACTOR` to cancel `Zoom`'s
                            // scaling, then scaled by the same frame fraction.
                            Zoom((CameraParams._distance.z - mTargetDistance) / ZOOM_FACTOR * (Time.deltaTime / mRotateTime));
                        }
                        mRotateTime -= Time.deltaTime;
                    }
                }
            }
        }

    }
}
