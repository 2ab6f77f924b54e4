/*
 * Builds and runs one skier in the scene. SetupModelBase rewinds the round's key events, copies a
 * "<ModelPath>_Base" template, records the mount point's rest position, calls SetupSkier to copy
 * the skier model under that mount point, and then gathers the track mesh colliders. SetupSkier
 * wires the camera target, sound node, shadow, animator, dress, racing line and LOD onto the new
 * model. UpdateSkier steps the follower and the animator's physics, and UpdateFrame runs mode
 * post-updates, animation and a downward track raycast that turns rigidbody physics off.
 * SetActiveState switches between a rebuilt animated model and a ragdoll-ready state, and
 * Hide/Show toggle rendering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Magic.Game.Common.User;

namespace Skiing
{
    public abstract class SkierBase
    {
        /// <summary>
        /// Cap on the mount point's local y while in FINISHANIMATION. For example, a rest y of 0.3
        /// is lowered to 0.1, while a rest y of 0.05 is left as is.
        /// </summary>
        protected const float MaxFinishHeight = 0.1f;

        protected SkierBase(string modelPath, string skierName, Http.PhysicsManager skierState, RaceControls.RaceGameData session, Weather weather, RaceControls.MiniModeBase data, RacePhysicsManager gameContext)
        {
            ModelPath = modelPath;
            SkierName = skierName;
            SkierState = skierState;
            this.Session = session;
            this.Weather = weather;
            this.SetData(data);
            this.GameContext = gameContext;
        }

        public SkierStatus GetStatus()
        {
            return status;
        }

        /// <summary>
        /// Needs MountPoint and MountPointRestPosition from SetupModelBase. Every status except
        /// FINISHANIMATION puts the mount point back at its rest position. FINISHANIMATION moves it
        /// only when the rest height is above the cap, and otherwise leaves it where it currently
        /// is.
        /// </summary>
        public void SetStatus(SkierStatus newStatus)
        {
            if (newStatus == SkierStatus.FINISHANIMATION)
            {
                Vector3 position = MountPointRestPosition;
                if (MountPointRestPosition.y > MaxFinishHeight)
                {
                    position.y = MaxFinishHeight;
                    MountPoint.localPosition = position;
                }
            }
            else
            {
                MountPoint.localPosition = MountPointRestPosition;
            }
            // status still holds the old value here, so only transitions out of FINISHANIMATION
            // are logged.
            if (status == SkierStatus.FINISHANIMATION && newStatus != SkierStatus.FINISHANIMATION)
            {
                App.Core.Global.LogCategoryInfo(LogCat.PHYSICS, "Set FinishAnimation to " + newStatus);
            }
            status = newStatus;
        }

        public RaceControls.MiniModeBase GetData()
        {
            return data;
        }

        protected void SetData(RaceControls.MiniModeBase value)
        {
            data = value;
        }

        /// <summary>
        /// Because SkierStatus is ordered, this is true for STOPPED, FINISHED, FINISHANIMATION and
        /// FINISHEDCRASH, or whenever IsStopped2 is set.
        /// </summary>
        public bool IsStopped()
        {
            return IsStopped2 || this.GetStatus() >= SkierStatus.STOPPED;
        }

        public bool IsActive2()
        {
            return isActive;
        }

        protected void SetActive(bool value)
        {
            isActive = value;
        }



        /// <summary>
        /// Both state getters read straight from the SkierState passed to the constructor.
        /// </summary>
        public int GetStateIndex()
        {
            return SkierState.StepCount;
        }

        public float GetStateValue()
        {
            return SkierState.GetStepRate();
        }

        /// <summary>
        /// On LOW, the first LOD distance is set to 0 and the next two are halved; for example,
        /// {50, 100, 200} becomes {0, 50, 100}. This needs at least three distances, and calling it
        /// again on the same LevelOfDetail halves them again. Skin weights follow the separate
        /// HighQuality flag, not Quality.
        /// </summary>
        public void ApplyQualitySettings()
        {
            // Reduce LOD distances when in low quality
            if (Quality == SkierQuality.LOW)
            {
                LevelOfDetail lod = Setup.MeshesRoot.GetComponent<LevelOfDetail>();
                lod.Distances[0] = 0;
                lod.Distances[1] /= 2.0f;
                lod.Distances[2] /= 2.0f;
            }

            SkinnedMeshRenderer[] renderers = Setup.MeshesRoot.GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (SkinnedMeshRenderer renderer in renderers)
            {
                // Bone4 lets each vertex follow up to four bones; Bone1 uses one.
                renderer.quality = HighQuality ? SkinQuality.Bone4 : SkinQuality.Bone1;
            }
        }

        public virtual void Initialize()
        {
        }

        /// <summary>
        /// Data is null-checked here, but UpdateSkier and LoadSavedValues use it unchecked.
        /// </summary>
        public virtual void Cleanup()
        {
            if (this.GetData() != null)
            {
                this.GetData().Cleanup();
            }
            UnityEngine.Object.Destroy(ModelBase);
        }

        /// <summary>
        /// Follower receives the mode's paused flag, so data must be set whenever a Follower
        /// exists.
        /// </summary>
        public virtual void UpdateSkier()
        {
            if (Follower != null)
            {
                Follower.Update(this.GetData().Paused());
            }
            if (Physics != null)
            {
                // After the finish, steering inputs are overridden before every physics step:
                // balance -0.5, lean and steer 0. Player input therefore no longer affects the
                // skier.
                if (this.GetStatus() == SkierStatus.FINISHED)
                {
                    Physics.Balance = -0.5f;
                    Physics.Lean = 0;
                    Physics.TargetSteer = 0;
                }
                Physics.Update(SkierState.GetUnitScale());
            }
        }

        /// <summary>
        /// ResetState runs first, so the five saved values are copied from the mode data after its
        /// reset.
        /// </summary>
        public virtual void LoadSavedValues()
        {
            this.GetData().ResetState();
            SavedLift = this.GetData().baseBonus;
            SavedWidth = this.GetData().extraTime;
            SavedDrag = this.GetData().resetBonus;
            SavedHeight = this.GetData().progressBonus;
            SavedDepth = this.GetData().extraBonus;
        }

        /// <summary>
        /// Turns every child rigidbody into a dynamic, gravity-driven body of mass 0.5. Each body
        /// starts with SavedVelocity, which SetActiveState stores on activation. The assert expects
        /// each collider to still be disabled before it is switched on.
        /// </summary>
        public void EnableRagdoll()
        {
            IsRagdollActive = false;
            Component[] bodies = Model.GetComponentsInChildren(typeof(Rigidbody));
            foreach (Rigidbody body in bodies)
            {
                body.isKinematic = false;
                body.detectCollisions = true;
                body.useGravity = true;
                body.mass = 0.5f;
                body.velocity = SavedVelocity;
                Collider[] colliders = body.GetComponents<Collider>();
                if (colliders != null)
                {
                    foreach (Collider collider in colliders)
                    {
                        App.Core.Global.Assert(!collider.enabled);
                        collider.enabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// IsHidden is set first so that UpdateFrame can reapply Hide to a rebuilt model. Renderers
        /// are turned off under MeshesRoot and under the rig's parent, together with the LOD
        /// component, ghost blenders, animations and the shadow blob.
        /// </summary>
        public virtual void Hide()
        {
            this.IsHidden = true;
            LevelOfDetail lod = Setup.MeshesRoot.GetComponent<LevelOfDetail>();
            lod.enabled = false;
            GhostAlphaBlender[] blenders = this.ModelBase.GetComponentsInChildren<GhostAlphaBlender>();
            if (blenders != null)
            {
                foreach (GhostAlphaBlender blender in blenders)
                {
                    blender.enabled = false;
                }
            }
            SkinnedMeshRenderer[] skinnedRenderers = Setup.MeshesRoot.GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (SkinnedMeshRenderer skinnedRenderer in skinnedRenderers)
            {
                skinnedRenderer.enabled = false;
            }
            MeshRenderer[] meshRenderers = RigTransform.parent.GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer meshRenderer in meshRenderers)
            {
                meshRenderer.enabled = false;
            }
            this.Physics.DisableAllAnimations();
            if (ShadowBlob != null)
            {
                ShadowBlob.enabled = false;
            }
        }

        /// <summary>
        /// Runs once per activation. physicsDisabled stays set until SetActiveState(false) clears
        /// it. Velocity is zeroed before the bodies become kinematic, so no leftover motion is
        /// kept.
        /// </summary>
        public void DisablePhysics()
        {
            if (this.IsActive2() == false || physicsDisabled)
            {
                return;
            }
            physicsDisabled = true;
            foreach (Rigidbody body in Model.GetComponentsInChildren(typeof(Rigidbody)))
            {
                body.velocity = Vector3.zero;
                body.detectCollisions = false;
                body.useGravity = false;
                body.isKinematic = true;
            }
        }

        /// <summary>
        /// Mode post-updates only run before STARTANIMATION, that is, while UNINITIALIZED or
        /// BEFORE_START.
        /// </summary>
        public virtual void UpdateFrame(float time, float timeScale)
        {
            if (this.GetData() != null && this.GetStatus() < SkierStatus.STARTANIMATION)
            {
                this.GetData().PostUpdate();
            }
            // modelChanged is consumed once. SetupSkier sets it on every rebuild, so a hidden
            // skier's freshly copied model, whose renderers start enabled, gets hidden again here.
            bool wasModelChanged = modelChanged;
            this.modelChanged = false;
            if (this.IsHidden)
            {
                if (wasModelChanged)
                {
                    this.Hide();
                }
                return;
            }

            this.Physics.UpdateAnimation(time, timeScale);
            // Casts a ray straight down from the rig, up to 10000 units, against each track
            // collider and stops at the first hit. If none is hit, rigidbody physics is turned
            // off. A null or empty collider list skips the test, so physics then stays on.
            if (!this.physicsDisabled && this.IsActive2() && this.TrackColliders != null && this.TrackColliders.Count > 0)
            {
                Ray ray = new Ray(this.RigTransform.position, new Vector3(0, -1, 0));
                RaycastHit hit;
                bool hitTrack = false;
                for (int i = 0; i < this.TrackColliders.Count && !hitTrack; i++)
                {
                    hitTrack |= this.TrackColliders[i].Raycast(ray, out hit, 10000);
                }
                if (!hitTrack)
                {
                    this.DisablePhysics();
                }
            }

            // The muscle test's time scale is only driven while the skier is inactive.
            if (!this.IsActive2() && this.MuscleTest != null)
            {
                MuscleTest.SetTimeScale(timeScale);
            }
        }

        public void ReapplyDress()
        {
            ApplyDress();
        }

        /// <summary>
        /// Rewinds the current round's key events to index 0. SetupModelBase calls this before
        /// building anything.
        /// </summary>
        public virtual void Reset()
        {
            this.Session.CurrentRound().keyEvents.SeekEventBack(0);
        }

        /// <summary>
        /// A null target detaches and resets every ghost blender. Otherwise each blender follows
        /// the target's rig, so the target must already have run SetupSkier.
        /// </summary>
        public void SetGhostTarget(SkierBase target)
        {

            GhostAlphaBlender[] blenders = this.ModelBase.GetComponentsInChildren<GhostAlphaBlender>();
            if (blenders != null)
            {
                foreach (GhostAlphaBlender blender in blenders)
                {
                    if (target == null)
                    {
                        blender.Target = null;
                        blender.Reset();
                    }
                    else
                    {
                        blender.Target = target.RigTransform.transform;
                    }
                }
            }
        }

        /// <summary>
        /// Deactivating always clears physicsDisabled so that the next activation can run the track
        /// test again. A repeated request to go inactive only re-shows a skier that is not hidden.
        /// Activation is refused while hidden.
        /// </summary>
        protected void SetActiveState(bool active, Achievements.Vec3 velocity)
        {
            if (!active)
            {
                this.physicsDisabled = false;
            }
            if (this.IsActive2() == active)
            {
                if (!active && !this.IsHidden)
                {
                    this.Show();
                }
                return;
            }
            if (active && this.IsHidden)
            {
                return;
            }
            // isActive is updated before SetupSkier runs, so the rebuilt model is built with the
            // skier already inactive.
            this.SetActive(active);
            if (!active)
            {
                this.SetupSkier();
            }
            else
            {
                // On activation, muscle-test collisions are turned off, the velocity is stored for
                // EnableRagdoll, and the shadow blob leaves the manual mode that SetupSkier put it
                // in.
                if (this.MuscleTest != null)
                {
                    MuscleTest.SetCollisions(false);
                }
                this.SavedVelocity = velocity.A();
                this.IsRagdollActive = true;
                if (this.ShadowBlob != null)
                {
                    this.ShadowBlob.ManualMode = false;
                }
            }
        }

        /// <summary>
        /// Needs MountPoint, CamTarget and the sound node from SetupModelBase. Each lookup failure
        /// logs and returns, leaving the later steps for that call undone.
        /// </summary>
        protected virtual void SetupSkier()
        {
            GameObject template = GameObject.Find(ModelPath);
            if (template == null)
            {
                App.Core.Global.LogError("Could not find skier model", null);
                return;
            }
            // The previous model is destroyed before copying a new one, so rebuilds from
            // SetActiveState(false) do not pile up copies.
            if (Model != null)
            {
                UnityEngine.Object.Destroy(Model);
            }
            Model = UnityEngine.Object.Instantiate(template) as GameObject;
            if (Model == null)
            {
                App.Core.Global.LogError("Could not instantiate skier '" + ModelPath + "'", null);
                return;
            }

            App.Core.Global.LogCategoryInfo(LogCat.PHYSICS, "SetupSkier: model setup named '" + SkierName + "'"); 
            
            Model.name = SkierName + "Model";
            Model.transform.parent = MountPoint;
            Model.transform.localPosition = Vector3.zero;
            Model.transform.localRotation = Quaternion.identity;
            Setup = Model.GetComponent<SkierSetup>();
            if (Setup == null)
            {
                App.Core.Global.LogError("Could not find SkierSetupScript", null);
                return;
            }
            // SetupModels may replace Setup.MeshesRoot, so it must run before the reparenting,
            // quality and LOD steps below read that field.
            SetupModels();
            if (UseMuscleTest)
            {
                MuscleTest = Model.GetComponent<MuscleTestScript>();
                if (MuscleTest != null)
                {
                    MuscleTest.Initialize();
                    MuscleTest.ForceAnimation = true;
                    // While the skier is still before STARTANIMATION, the muscle test does not
                    // compute extra height.
                    if (this.GetStatus() < SkierStatus.STARTANIMATION)
                    {
                        MuscleTest.CalculateExtraHeight = false;
                    }
                }
            }
            // Only switchers whose original material name matches the shadow blob material are
            // changed. Their materials get alpha 0.5 in SNOW and 1 otherwise.
            MaterialSwitcher[] switchers = Setup.ShadowBlobMaterialSwitcher.GetComponents<MaterialSwitcher>();
            foreach (MaterialSwitcher switcher in switchers)
            {
                if (switcher.OriginalMaterial.name == Setup.ShadowBlobMaterial.name)
                {
                    foreach (Material material in switcher.Materials)
                    {
                        Color color = material.GetColor("_Color");
                        color.a = this.Weather == Weather.SNOW ? 0.5f : 1;
                        material.SetColor("_Color", color);
                    }
                }
            }
            Setup.MeshesRoot.transform.parent = Setup.SkierRig.transform;
            Transform camTargetRoot = Setup.CamTargetRoot;
            // Setting Transform.parent keeps the world pose, so the old local position, rotation
            // and scale are saved and written back. The camera target then sits at the same local
            // offset under the new model's root.
            Vector3 position = CamTarget.localPosition;
            Quaternion rotation = CamTarget.localRotation;
            Vector3 scale = CamTarget.localScale;
            CamTarget.parent = camTargetRoot;
            CamTarget.localPosition = position;
            CamTarget.localRotation = rotation;
            CamTarget.localScale = scale;

            // Attach sound node to the camera target root
            if (soundBaseNode != null)
            {
                position = soundBaseNode.localPosition;
                rotation = soundBaseNode.localRotation;
                scale = soundBaseNode.localScale;
                soundBaseNode.parent = camTargetRoot;
                soundBaseNode.localPosition = position;
                soundBaseNode.localRotation = rotation;
                soundBaseNode.localScale = scale;
            }

            LeftFoot = Setup.LeftFoot.transform;
            RightFoot = Setup.RightFoot.transform;
            AnimationRoot = Setup.SkierAnimationRoot;
            RigTransform = Setup.SkierRig.transform;
            // A fresh SkierAnimator replaces Physics on every rebuild, after the rig, feet and
            // animation root are taken from the new model.
            Physics = new SkierAnimator(this);
            ShadowBlob = Model.GetComponentInChildren<ShadowBlobCaster>();
            if (ShadowBlob == null)
            {
                App.Core.Global.LogError("Could not find ShadowBlobCaster", null);
            }
            else
            {
                // The shadow stays in manual mode until SetActiveState(true) switches it off.
                ShadowBlob.ManualMode = true;
                ShadowBlob.SetTrackColliders(GameContext.GetPhysicsScene().Setup.TrackCollisionUnity);
            }
            Tracks = Model.GetComponentsInChildren<SkierTracks>();

            ApplyDress();
            this.SetLineColor(LineColor);
            this.ApplyQualitySettings();
            // SkierQuality is ordered, so LOW and MEDIUM both restart the LOD component here,
            // after ApplyQualitySettings has adjusted its distances.
            if (Quality <= SkierQuality.MEDIUM)
            {
                LevelOfDetail lod = Setup.MeshesRoot.GetComponent<LevelOfDetail>();
                lod.Start();
            }
            this.modelChanged = true;
        }
        /// <summary>
        /// The colour is stored even when the model has no RacingLine, so a later rebuild reapplies
        /// it through SetupSkier. Model must not be null.
        /// </summary>
        public void SetLineColor(Color color)
        {
            this.LineColor = color;
            this.RacingLineTrail = this.Model.GetComponentInChildren<RacingLine>();
            if (this.RacingLineTrail == null)
            {
                return;
            }
            RacingLineTrail.LineColor = this.LineColor;
        }

        /// <summary>
        /// Order matters here. Reset runs, then the base is copied and named SkierName, and the
        /// mount point's rest position is recorded before SetupSkier so that SetStatus can return
        /// to it.
        /// </summary>
        public virtual void SetupModelBase(bool value)
        {
            this.Reset();
            GameObject template;
            template = GameObject.Find(ModelPath + "_Base");
            if (template == null)
            {
                App.Core.Global.LogError("Could not find skier model base (" + ModelPath + "_Base)", null);
                return;
            }
            ModelBase = UnityEngine.Object.Instantiate(template) as GameObject;
            if (ModelBase == null)
            {
                App.Core.Global.LogError("Could not instantiate skier model base", null);
                return;
            }
            ModelBase.name = SkierName;
            ModelBaseTransform = ModelBase.transform;
            BaseSetup = ModelBase.GetComponent<SkierBaseSetup>();
            if (BaseSetup == null)
            {
                App.Core.Global.LogError("missing SkierBaseSetup.", null);
                return;
            }
            CamTarget = BaseSetup.CamTarget;
            soundBaseNode = BaseSetup.SoundBaseNode;
            MountPoint = BaseSetup.SkierMountPoint;
            MountPointRestPosition = MountPoint.localPosition;
            this.SetupSkier();
            // MaxLodDistance drops its 200 default and becomes the largest distance over all
            // non-null models. For example, {0, 50, 100} and {25, 150} give 150. If no model has a
            // LevelOfDetail, it stays 0.
            this.MaxLodDistance = 0;
            IEnumerable<Transform> models = from candidate in Setup.Models where candidate != null select candidate;
            foreach (Transform model in models)
            {
                LevelOfDetail lod = model.GetComponent<LevelOfDetail>();
                if (lod != null)
                {
                    foreach (float distance in lod.Distances)
                    {
                        this.MaxLodDistance = Mathf.Max(MaxLodDistance, distance);
                    }
                }
            }
            // The list is created only when a non-null track object exists, so it can stay null.
            // UpdateFrame treats null as "skip the track test".
            foreach (GameObject collisionObject in this.GameContext.GetPhysicsScene().Setup.TrackCollisionUnity)
            {
                if (collisionObject != null)
                {
                    if (TrackColliders == null)
                    {
                        TrackColliders = new List<MeshCollider>();
                    }
                    TrackColliders.AddRange(collisionObject.GetComponentsInChildren<MeshCollider>());
                }
            }
        }

        /// <summary>
        /// IsHidden is cleared even for an active skier, but rendering is only restored while
        /// inactive. LOD states are marked dirty so the component re-evaluates after being
        /// re-enabled.
        /// </summary>
        public virtual void Show()
        {
            IsHidden = false;
            if (this.IsActive2())
            {
                return;
            }
            LevelOfDetail lod = Setup.MeshesRoot.GetComponent<LevelOfDetail>();
            lod.enabled = true;
            lod.MarkStatesDirty();
            SkinnedMeshRenderer[] skinnedRenderers = Setup.MeshesRoot.GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (SkinnedMeshRenderer skinnedRenderer in skinnedRenderers)
            {
                skinnedRenderer.enabled = true;
            }
            MeshRenderer[] meshRenderers = this.RigTransform.parent.GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer meshRenderer in meshRenderers)
            {
                meshRenderer.enabled = true;
            }
            GhostAlphaBlender[] blenders = ModelBase.GetComponentsInChildren<GhostAlphaBlender>();
            if (blenders != null)
            {
                foreach (GhostAlphaBlender blender in blenders)
                {
                    blender.enabled = true;
                }
            }
            if (ShadowBlob != null)
            {
                ShadowBlob.enabled = true;
            }
        }

        public virtual void Start()
        {
        }

        public virtual void StopShadow()
        {
            if (ShadowBlob != null)
            {
                ShadowBlob.Stop = true;
            }
        }

        /// <summary>
        /// Does nothing unless Session.Physics is AvatarData. Only the model at playerModel stays
        /// active and becomes MeshesRoot. For example, with three models and playerModel 1, models
        /// 0 and 2 are deactivated. An out-of-range index deactivates them all and leaves
        /// MeshesRoot as it was.
        /// </summary>
        public void SetupModels()
        {
            var avatar = Session.Physics as Avatars.AvatarData;
            if (avatar != null)
            {
                for (var index = 0; index < this.Setup.Models.Length; index++)
                {
                    var model = this.Setup.Models[index];
                    if (index == avatar.playerModel)
                    {
                        this.Setup.MeshesRoot = model;
                    }
                    model.gameObject.SetActive(index == avatar.playerModel);
                }
            }
        }

        /// <summary>
        /// Runs only when the game edition allows dress customization and the session holds
        /// AvatarData. The customizer is searched for among inactive children too.
        /// </summary>
        private void ApplyDress()
        {
            DressCustomizer[] dressCustomizers = this.Model.GetComponentsInChildren<DressCustomizer>();
            XmlGameEdition edition = (XmlGameEdition)State.Get<GameArgumentsBase>().Edition;

            if (dressCustomizers != null && edition.DressCustomization)
            {
                var avatar = Session.Physics as Avatars.AvatarData; 
                if (avatar != null)
                {
                    var customizer = this.Model.GetComponentsInChildren<CustomAvatar.AvatarCustomizer>(true).FirstOrDefault();

                    foreach (var startingNumber in this.Model.GetComponentsInChildren<CustomAvatar.SkierStartingNumber>())
                    {
                        startingNumber.IsDirty = true;
                    }

                    // Starting numbers and every avatar feature are marked dirty, and the jersey
                    // feature takes the avatar's index. ApplyAppearance runs last, after the dress
                    // colours and texture are copied.
                    avatar.UpdateLeaderStatus(Session.Info.PlayerName, null);

                    foreach (var feature in customizer.AvatarFeatures)
                    {
                        if (feature.Id == CustomAvatar.FeatureId.Jersey)
                        {
                            feature.SetSelectedIndex(avatar.jersey);
                        }

                        feature.MarkDirty(true);
                    }

                    foreach (DressCustomizer dressCustomizer in dressCustomizers)
                    {
                        dressCustomizer.Color0 = avatar.dressColor1;
                        dressCustomizer.Color1 = avatar.dressColor2;
                        dressCustomizer.ColorblendTexture = avatar.dressId;
                    }

                    customizer.ApplyAppearance(avatar);
                }
            }
        }

        /// <summary>
        /// Ordered from lowest to highest; SetupSkier compares with &lt;=, so the order carries
        /// meaning.
        /// </summary>
        [ObfuscatorSkipType]
        public enum SkierQuality
        {
            LOW,
            MEDIUM,
            HIGH
        }

        /// <summary>
        /// Chooses the skin weight count, independently of Quality.
        /// </summary>
        public bool HighQuality;

        /// <summary>
        /// Set by Hide and cleared by Show. While true, UpdateFrame skips animation and the track
        /// test, and SetActiveState refuses activation.
        /// </summary>
        public bool IsHidden;

        public bool UseMuscleTest;

        public RaceControls.RaceGameData Session;

        /// <summary>
        /// Set when SetActiveState activates the skier; EnableRagdoll sets it to false.
        /// </summary>
        public bool IsRagdollActive;

        public bool Loaded;

        public SkierAnimator Physics;

        public Transform CamTarget;

        public GameObject Model;

        public Transform RigTransform;

        public GameObject ModelBase;

        public SkierBaseSetup BaseSetup;

        public SkierSetup Setup;

        public SkierComponentBase Follower;

        /// <summary>
        /// Forces IsStopped to true regardless of status.
        /// </summary>
        protected bool IsStopped2;

        protected float SavedHeight;

        protected float SavedDepth;

        protected float SavedWidth;

        protected float SavedDrag;

        protected float SavedLift;

        protected string SkierName;

        protected Transform LeftFoot;

        protected string ModelPath;

        protected MuscleTestScript MuscleTest;

        /// <summary>
        /// Set by SetupSkier and consumed once by UpdateFrame.
        /// </summary>
        private bool modelChanged;

        protected Http.PhysicsManager SkierState;

        protected RacePhysicsManager GameContext;

        protected RacingLine RacingLineTrail;

        protected Vector3 SavedVelocity;

        /// <summary>
        /// Latches DisablePhysics until SetActiveState(false) clears it.
        /// </summary>
        private bool physicsDisabled;

        protected Transform RightFoot;

        protected ShadowBlobCaster ShadowBlob;

        protected Transform AnimationRoot;

        protected Transform MountPoint;

        /// <summary>
        /// The mount point's local position when the base was copied; SetStatus restores it or caps
        /// its height.
        /// </summary>
        protected Vector3 MountPointRestPosition;

        protected Transform ModelBaseTransform;

        private Transform soundBaseNode;

        protected SkierTracks[] Tracks;

        /// <summary>
        /// Mesh colliders of the physics scene's track, used for the downward raycast in
        /// UpdateFrame.
        /// </summary>
        protected List<MeshCollider> TrackColliders;

        protected Weather Weather;

        private RaceControls.MiniModeBase data;

        /// <summary>
        /// Read through IsActive2 and written only through SetActive.
        /// </summary>
        private bool isActive;

        /// <summary>
        /// Ordered by race progress. IsStopped, UpdateFrame and SetupSkier compare values with &lt;
        /// and &gt;=, so reordering members changes their behaviour.
        /// </summary>
        [ObfuscatorSkipType]
        public enum SkierStatus
        {
            UNINITIALIZED,
            BEFORE_START,   //1  countdown not reached, etc.
            STARTANIMATION, //2  running start animation, no physics
            STARTING,       //3  moving into start position
            RACING,         //4  ski physics on, on track
            CRASHING,       //5  ski physics on, out of track
            STOPPED,        //6  ski physics on, stand
            FINISHED,       //7  ski physics off, animation not finished
            FINISHANIMATION,//8  running finish animation, no physics
            FINISHEDCRASH   //9  finished == LAST_STATUS_NOT_AFFECTED_BY_AVALANCHE && > FINISHED
        }

        public bool IsVisible = true;

        /// <summary>
        /// Replaced in SetupModelBase by the largest LOD distance found.
        /// </summary>
        public float MaxLodDistance = 200f;

        public SkierQuality Quality = SkierQuality.HIGH;

        /// <summary>
        /// Red with alpha 0.35, applied to the racing line on each model rebuild.
        /// </summary>
        public Color LineColor = new Color(1f, 0f, 0f, 0.35f);

        public Achievements.CameraTransition PhysicsSettings = new Achievements.CameraTransition(true);

        /// <summary>
        /// Starts at BEFORE_START, so mode post-updates run until the status reaches
        /// STARTANIMATION.
        /// </summary>
        private SkierStatus status = SkierStatus.BEFORE_START;
    }
}
