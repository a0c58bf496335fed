/*
 * Exposes engine, scene, audio, camera, character and save-profile operations as static functions
 * that game scripts call by name. Numeric parameters arrive as doubles and are cast to float or
 * truncated to int before use. Many calls hand their work to
 * ScriptInstance.CurrentlyExecutingScript.AddPostScriptAction, so the effect runs only after the
 * calling script's own statements finish. The rest act immediately on SceneManager.CurrentScene,
 * ProfileManager.CurrentProfile or the game controller. Shared static state ties the calls
 * together: the controller and its glitch value source, a map of spawned characters keyed by
 * script IDs, the running post-effect interpolators and the current terminal. The GameController
 * setter must run before the glitch functions, and SetTerminal before the terminal functions.
 */
using System;
using System.Collections.Generic;
using AdvanceMath;
using TE.Graphics;
using System.Globalization;

namespace TE
{
    public static class ScriptFunctions
    {
        /// <summary>
        /// Backing field for GameController. Most controller-dependent functions below check it for
        /// null and silently do nothing when no controller is assigned.
        /// </summary>
        private static GameControllerBase gameController;
        /// <summary>
        /// The glitch interpolator currently running, if any. A new InterpolateGlitchFx call stops
        /// it so that two interpolators never write the same value source, and its completion
        /// callback sets it back to null.
        /// </summary>
        private static Interpolator postFxGlitchAmountInterpolator;
        /// <summary>
        /// Value source registered on the current controller's PostFxGlitchAmount. Glitch calls
        /// write into it rather than into the controller directly. It is created only in the
        /// GameController setter, so it is null until a controller has been assigned.
        /// </summary>
        private static ValueSource postFxGlitchAmountScriptedValueSource;
        /// <summary>
        /// Running saturation interpolator. It follows the same stop-then-replace rule as the
        /// glitch interpolator, but it writes straight to the controller property.
        /// </summary>
        private static Interpolator postFxSaturationInterpolator;
        /// <summary>
        /// Running noise interpolator, handled in the same way as the saturation one.
        /// </summary>
        private static Interpolator postFxNoiseInterpolator;
        /// <summary>
        /// Maps script-chosen IDs to characters spawned by AddNPC. ID 0 is never stored, because
        /// GetScriptableCharacter resolves 0 to the player. The map is emptied whenever a different
        /// controller is assigned, so IDs do not outlive the controller that spawned the
        /// characters.
        /// </summary>
        private static readonly Dictionary<int, IScriptableCharacter> spawnedCharacters = new Dictionary<int, IScriptableCharacter>();
        /// <summary>
        /// Target of the Terminal* functions. While it is null, those functions log a warning and
        /// return without acting.
        /// </summary>
        private static ITerminal terminal;

        public static GameControllerBase GameController
        {
            get { return gameController; }
            // The setter acts only when a different instance is assigned. Assigning the same
            // controller again keeps the spawned characters and the existing value source. The new
            // value is dereferenced to register the source, so the setter expects a non-null
            // controller.
            set
            {
                if(value != gameController)
                {
                    // Spawned characters belong to the previous controller's game, so their IDs
                    // are dropped before the switch.
                    spawnedCharacters.Clear();
                    gameController = value;
                    // Each controller gets its own fresh source. Glitch values written afterwards
                    // reach only the new controller's PostFxGlitchAmount, and the old source stays
                    // registered on the old controller.
                    postFxGlitchAmountScriptedValueSource = new ValueSource();
                    gameController.PostFxGlitchAmount.AddSource(postFxGlitchAmountScriptedValueSource);
                }
            }
        }

        /// <summary>
        /// Replaces the current terminal. Passing null switches the terminal functions back to
        /// their warning path.
        /// </summary>
        public static void SetTerminal(ITerminal terminal)
        {
            ScriptFunctions.terminal = terminal;
        }

        public static double GetRandomDouble(double min, double max)
        {
            // Both bounds are narrowed to float before the library call, so the result has float
            // precision even though it is returned as a double.
            return Matf.Random.Float((float) min, (float) max);
        }

        /// <summary>
        /// The current profile is captured when the function is called, and the save runs only
        /// after the script ends. The profile that was current at call time is the one saved, even
        /// if the current profile changes in between.
        /// </summary>
        public static void SaveProfile(string nothing)
        {
            var profile = ProfileManager.CurrentProfile;

            ScriptInstance.CurrentlyExecutingScript.AddPostScriptAction(()=>
                                                          {
                                                              profile.SaveAll();
                                                          });
        }

        /// <summary>
        /// Unlike SaveProfile, nothing is captured at call time. The controller is read and
        /// null-checked only when the post-script action runs, so a missing controller at that
        /// point simply skips the save.
        /// </summary>
        public static void SaveProfileIncludingPlayerPosition(string nothing)
        {
            ScriptInstance.CurrentlyExecutingScript.AddPostScriptAction(() =>
                                                          {
                                                              if(GameController != null)
                                                              {
                                                                  GameController.SaveIncludingPlayerPosition();
                                                              }
                                                          });
            
        }

        /// <summary>
        /// Thin wrapper that creates the interpolator in the manager of the scene that is current
        /// at call time. Nothing is deferred, so the interpolator starts with this call.
        /// </summary>
        public static Interpolator CreateInterpolator(float start, float end, float length, bool usesGameTime, Action<Interpolator> step,
            Action<Interpolator> completed)
        {
            return SceneManager.CurrentScene.InterpolatorManager.Create(start, end, length, usesGameTime, step, completed);
        }

        /// <summary>
        /// The tick length is narrowed to float, and a fixed false is passed as the second argument
        /// to DelayManager.Create. The returned Delay lets the caller keep a handle on it.
        /// </summary>
        public static Delay CreateDelay(double tickLength, TimeType timeType, Action<Delay> tick)
        {
            return SceneManager.CurrentScene.DelayManager.Create((float)tickLength, false, timeType, tick);
        }

        public static int GetCollectedOrbCount()
        {
            return ProfileManager.CurrentProfile.OrbsCollected;
        }

        /// <summary>
        /// Door IDs are truncated by the int cast, so 3.9 becomes door 3. The spawn info is
        /// registered before FadeOut starts. This order matters because the level change is taken
        /// from the data stored for the fade-out, so setting it afterwards would leave the fade
        /// without its target.
        /// </summary>
        public static void GoToRoom(string targetLevelName, double targetDoorId, double fadeOutTime, bool dontSave)
        {
            PlayerSpawnInfo spawnInfo = new PlayerSpawnInfo(targetLevelName, (int)targetDoorId);
            spawnInfo.IsVirtualSpawnInfo = true;
            spawnInfo.DontSaveProgress = dontSave;
            GameController.SetChangeLevelDataForFadeOut(spawnInfo);
            GameController.FadeOut((float)fadeOutTime);
        }

        /// <summary>
        /// Only stores the spawn info on the controller and starts no fade. Both
        /// return-to-after-death flags are set and the after-death level is the same as the target
        /// level. The door ID is truncated as in GoToRoom.
        /// </summary>
        public static void SetDeathTargetRoom(string targetLevelName, double targetDoorId)
        {
            PlayerSpawnInfo spawnInfo = new PlayerSpawnInfo(targetLevelName, (int)targetDoorId);
            spawnInfo.DontReturnToAfterDeathPositionOnRestart = true;
            spawnInfo.ReturnToAfterDeathPosition = true;
            spawnInfo.AfterDeathLevelName = targetLevelName;
            GameController.SetChangeLevelDataForFadeOut(spawnInfo);
        }

        /// <summary>
        /// Reads the backing field directly and does nothing while no controller is set.
        /// </summary>
        public static void PdaSetUsable(bool isUsable)
        {
            if(gameController != null)
            {
                gameController.IsPdaUsable = isUsable;
            }
        }

        /// <summary>
        /// These are public delegate fields bound to private implementations, rather than methods.
        /// Callers invoke them like functions, and any code with access can reassign them.
        /// </summary>
        public static AttachToEntityGroupDelegate AttachToEntityGroup = AttachToEntityGroupFunc;
        public static AttachToEntityGroupBoneDelegate AttachToEntityGroupBone = AttachToEntityGroupBoneFunc;

        /// <summary>
        /// Resolves a named float or double property on the first entity of a group and animates it
        /// from startValue to endValue over the given time. Each lookup failure logs a warning and
        /// returns early, and the stages run in order: entity, invocation info, property, type. The
        /// interpolator is created at once, not after the script, and each step writes the
        /// interpolated value through EditableProperty.SetValue.
        /// </summary>
        public static void InterpolateProperty(string groupName, string propertyName, double startValue, double endValue, double time)
        {    
            EditableProperty property;
            // Only the first matching entity is animated. Other entities in the same group keep
            // their values.
            Entity ent = GetFirstEntityFromEntityGroup(groupName);

            if (ent == null)
            {
                Log.Write("Could not find entity with entityGroup '" + groupName + "' on InterpolateParameter().", DebugLevel.Warning);
                return;
            }

            EntityInvokationInfo invInfo = SerializationManager.GetEntityInvokationInfo(ent);
            if (invInfo == null)
            {
                Log.Write("Could not find entity invokation info on InterpolateParameter().", DebugLevel.Warning);
                return;
            }

            // TryGetValue leaves property null on a miss, and the null check below turns that into
            // a logged warning.
            invInfo.properties.TryGetValue(propertyName, out property);

            if (property == null)
            {
                Log.Write("Could not find property called '" + propertyName + "' on InterpolateParameters().", DebugLevel.Warning);
                return;
            }
            // Only float and double properties pass, because the interpolator produces float
            // values that are written back through SetValue.
            if (property.Type != typeof(float) && property.Type != typeof(double) && property.Type != typeof(float) &&
                property.Type != typeof(double))
            {
                Log.Write("Property type is not Float or Double for property called '" + propertyName + "' on InterpolateParameters().", DebugLevel.Warning);
                return;
            }

            // The completion callback writes the exact endValue cast to float. This leaves the
            // property at the target value rather than at whatever the last step produced.
            SceneManager.CurrentScene.InterpolatorManager.Create((float) startValue, (float) endValue, (float) time, false, (interpolator) =>
                                                                           {
                                                                               property.SetValue(ent, interpolator.Value);
                                                                           }, (interpolator) =>
                                                                                  {
                                                                                      property.SetValue(ent, (float) endValue);
                                                                                  });

        }

        /// <summary>
        /// Returns the first entity in the current scene whose entity group matches.
        /// </summary>
        private static Entity GetFirstEntityFromEntityGroup(string groupName)
        {
            // Linear scan in list order with the count read once. It returns the first entity
            // whose group string equals groupName, or null when none matches or the list is empty.
            List<Entity> entitiesCopyList = SceneManager.CurrentScene.GetEntityList();
            for (int i = 0, length = entitiesCopyList.Count; i < length; i++)
            {
                Entity ent = entitiesCopyList[i];
                if(ent.EntityGroup.Equals(groupName))
                {
                    return ent;
                }
            }
            return null;
        }

        /// <summary>
        /// Sets Enabled on every entity of the group, not just the first. A null or empty name
        /// returns immediately, so entities with an empty group can never be selected through it.
        /// </summary>
        public static void EnableAllEntitiesInGroup(string groupName)
        {
            if(string.IsNullOrEmpty(groupName))
            {
                return;
            }
            // Matching uses string.Equals, which is ordinal and case-sensitive, so "Door" and
            // "door" are different groups.
            List<Entity> entitiesCopyList = SceneManager.CurrentScene.GetEntityList();
            for (int i = 0, length = entitiesCopyList.Count; i < length; i++)
            {
                Entity ent = entitiesCopyList[i];
                if(ent.EntityGroup.Equals(groupName))
                {
                    ent.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Starts FadeOut on every group member that implements IFadeable. Members that do not
        /// implement it are skipped without a warning. The call is made during the scan and not
        /// deferred.
        /// </summary>
        public static void FadeOutFadeableEntitiesInGroup(string groupName, double time)
        {
            if(string.IsNullOrEmpty(groupName))
            {
                return;
            }
            // Double is needed when passing the parameter due to being the default meta type.
            float fTime = (float)time; 
            List<Entity> entitiesCopyList = SceneManager.CurrentScene.GetEntityList();
            for (int i = 0, length = entitiesCopyList.Count; i < length; i++)
            {
                Entity ent = entitiesCopyList[i];
                if (!ent.EntityGroup.Equals(groupName)) 
                    continue;

                IFadeable fadeable = ent as IFadeable;
                if(fadeable != null)
                {
                    fadeable.FadeOut(fTime);
                }
            }
        }

        /// <summary>
        /// Mirror of FadeOutFadeableEntitiesInGroup that calls FadeIn with the same float time on
        /// each IFadeable group member.
        /// </summary>
        public static void FadeInFadeableEntitiesInGroup(string groupName, double time)
        {
            if(string.IsNullOrEmpty(groupName))
            {
                return;
            }
            // Double is needed when passing the parameter due to being the default meta type.
            float fTime = (float)time; 
            List<Entity> entitiesCopyList = SceneManager.CurrentScene.GetEntityList();
            for (int i = 0, length = entitiesCopyList.Count; i < length; i++)
            {
                Entity ent = entitiesCopyList[i];
                if (!ent.EntityGroup.Equals(groupName)) 
                    continue;

                IFadeable fadeable = ent as IFadeable;
                if(fadeable != null)
                {
                    fadeable.FadeIn(fTime);
                }
            }
        }

        /// <summary>
        /// Counterpart of EnableAllEntitiesInGroup that sets Enabled to false on every matching
        /// entity. A null or empty name does nothing.
        /// </summary>
        public static void DisableAllEntitiesInGroup(string groupName)
        {
            if(string.IsNullOrEmpty(groupName))
            {
                return;
            }
            List<Entity> entitiesCopyList = SceneManager.CurrentScene.GetEntityList();
            for (int i = 0, length = entitiesCopyList.Count; i < length; i++)
            {
                Entity ent = entitiesCopyList[i];
                if(ent.EntityGroup.Equals(groupName))
                {
                    ent.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Calls Remove on each matching entity immediately during the scan. What Remove does to
        /// the scene list is decided by Entity, and the loop reads the count only once at the
        /// start.
        /// </summary>
        public static void RemoveAllEntitiesInGroup(string groupName)
        {
            if(string.IsNullOrEmpty(groupName))
            {
                return;
            }
            List<Entity> entitiesCopyList = SceneManager.CurrentScene.GetEntityList();
            for (int i = 0, length = entitiesCopyList.Count; i < length; i++)
            {
                Entity ent = entitiesCopyList[i];
                if (!ent.EntityGroup.Equals(groupName)) 
                    continue;            
                ent.Remove();
            }
        }

        /// <summary>
        /// Triggering is deferred until the current script has finished, so trigger groups fire
        /// after the script's remaining statements rather than in the middle of them. The group
        /// name is captured by the closure.
        /// </summary>
        public static void TriggerTriggerGroup(string groupName)
        {
            ScriptInstance.CurrentlyExecutingScript.AddPostScriptAction(() =>
                                                          {
                                                              TriggerHelper.TriggerTrueOnTriggerGroup(groupName);
                                                          });
        }

        /// <summary>
        /// Same deferred pattern, but it sends the false trigger to the group.
        /// </summary>
        public static void TriggerTriggerGroupFalse(string groupName)
        {
            ScriptInstance.CurrentlyExecutingScript.AddPostScriptAction(() =>
                                                          {
                                                              TriggerHelper.TriggerFalseOnTriggerGroup(groupName);
                                                          });
        }

        /// <summary>
        /// Deferred in the same way. The skeleton animation is started through TriggerHelper after
        /// the script completes.
        /// </summary>
        public static void TriggerAnimatedSkeleton(string groupName)
        {
            ScriptInstance.CurrentlyExecutingScript.AddPostScriptAction(() =>
                                                          {
                                                              TriggerHelper.TriggerAnimatedSkeleton(groupName);
                                                          });
        }

        /// <summary>
        /// Every entity in the attachable group that implements ITransformationAttachable receives
        /// the same attachment. The target is passed on as a group name for the attachment handler
        /// to resolve. Offsets become a float Vector3D, and the rotation offset and weight are
        /// narrowed to float. If either group name is null or empty, nothing happens.
        /// </summary>
        private static void AttachToEntityGroupFunc(string attachableGroupName, string attachmentTargetGroupName, double xOffset, double yOffset,
            double zOffset, double rotationOffset, double weight, bool followRotation, bool followSmoothly, bool relative)
        {
            if(string.IsNullOrEmpty(attachableGroupName) || string.IsNullOrEmpty(attachmentTargetGroupName))
            {
                return;
            }
            List<Entity> entitiesCopyList = SceneManager.CurrentScene.GetEntityList();
            for (int i = 0, length = entitiesCopyList.Count; i < length; i++)
            {
                Entity ent = entitiesCopyList[i];
                if(ent.EntityGroup.Equals(attachableGroupName))
                {
                    ITransformationAttachable attachable = ent as ITransformationAttachable;
                    if(attachable != null)
                    {
                        attachable.GetAttachmentHandler().Attach(attachmentTargetGroupName,
                            new Vector3D((float) xOffset, (float) yOffset, (float) zOffset), (float) rotationOffset, (float)weight, followRotation, followSmoothly, relative);
                    }
                }
            }
        }

        /// <summary>
        /// Same as AttachToEntityGroupFunc but attaches to a named bone of the target. Only the two
        /// group names are checked for null or empty; the bone name is passed through as given.
        /// </summary>
        private static void AttachToEntityGroupBoneFunc(string attachableGroupName, string attachmentTargetGroupName, string attachmentTargetBoneName,
            double xOffset, double yOffset, double zOffset, double rotationOffset, double weight, bool followRotation, bool followSmoothly, bool relative)
        {
            if(string.IsNullOrEmpty(attachableGroupName) || string.IsNullOrEmpty(attachmentTargetGroupName))
            {
                return;
            }
            List<Entity> entitiesCopyList = SceneManager.CurrentScene.GetEntityList();
            for (int i = 0, length = entitiesCopyList.Count; i < length; i++)
            {
                Entity ent = entitiesCopyList[i];
                if(ent.EntityGroup.Equals(attachableGroupName))
                {
                    ITransformationAttachable attachable = ent as ITransformationAttachable;
                    if(attachable != null)
                    {
                        attachable.GetAttachmentHandler().AttachToBone(attachmentTargetGroupName, attachmentTargetBoneName,
                            new Vector3D((float) xOffset, (float) yOffset, (float) zOffset), (float) rotationOffset,
                            (float) weight, followRotation, followSmoothly, relative);
                    }
                }
            }
        }

        /// <summary>
        /// Detaches every attachable entity in the group. Group members that are not attachable are
        /// skipped through the continue.
        /// </summary>
        public static void UnAttachFromEntityGroup(string attachableGroupName)
        {
            if(string.IsNullOrEmpty(attachableGroupName))
            {
                return;
            }
            List<Entity> entitiesCopyList = SceneManager.CurrentScene.GetEntityList();
            for (int i = 0, length = entitiesCopyList.Count; i < length; i++)
            {
                Entity ent = entitiesCopyList[i];
                if(ent.EntityGroup.Equals(attachableGroupName))
                {
                    ITransformationAttachable attachable = ent as ITransformationAttachable;
                    if(attachable == null)
                    {
                        continue;
                    }
                    attachable.GetAttachmentHandler().UnAttach();
                }
            }
        }

        /// <summary>
        /// The id is truncated to int, so 2.9 looks up node 2. A missing node logs a warning and
        /// returns 0, which a script cannot tell apart from a node whose X is really 0.
        /// </summary>
        public static float TargetNodeGetX(double id)
        {
            int intId = (int)id;
            TargetNode targetNode = TargetNode.GetTargetNodeFromCurrentSceneWithId(intId);
            if(targetNode != null)
            {
                return targetNode.XPosition;
            }
            // The ID is formatted with the invariant culture, so the log text does not depend on
            // the machine's locale.
            Log.Write("Could not find a target node with TargetId " + ((int)intId).ToString(CultureInfo.InvariantCulture) + " in script function target_node_get_x.", DebugLevel.Warning);
            return 0;
        }

        /// <summary>
        /// Same lookup and fallback of 0 as TargetNodeGetX, returning the node's Y position.
        /// </summary>
        public static float TargetNodeGetY(double id)
        {
            int intId = (int)id;
            TargetNode targetNode = TargetNode.GetTargetNodeFromCurrentSceneWithId(intId);
            if(targetNode != null)
            {
                return targetNode.YPosition;
            }
            Log.Write("Could not find a target node with TargetId " + ((int) intId).ToString(CultureInfo.InvariantCulture) + " in script function target_node_get_y.", DebugLevel.Warning);
            return 0;
        }

        /// <summary>
        /// Same lookup and fallback of 0, returning the node's Z position.
        /// </summary>
        public static float TargetNodeGetZ(double id)
        {
            int intId = (int)id;
            TargetNode targetNode = TargetNode.GetTargetNodeFromCurrentSceneWithId(intId);
            if(targetNode != null)
            {
                return targetNode.ZPosition;
            }
            Log.Write("Could not find a target node with TargetId " + ((int) intId).ToString(CultureInfo.InvariantCulture) + " in script function target_node_get_z.", DebugLevel.Warning);
            return 0;
        }

        /// <summary>
        /// Returns the node's ZAngle, with 0 on a missing node as in the position getters.
        /// </summary>
        public static float TargetNodeGetAngle(double id)
        {
            int intId = (int)id;
            TargetNode targetNode = TargetNode.GetTargetNodeFromCurrentSceneWithId(intId);
            if(targetNode != null)
            {
                return targetNode.ZAngle;
            }
            Log.Write("Could not find a target node with TargetId " + ((int) intId).ToString(CultureInfo.InvariantCulture) + " in script function target_node_get_angle.", DebugLevel.Warning);
            return 0;
        }

        /// <summary>
        /// Whenever a controller exists, StartGravity is set to zero, even when effectEnabled is
        /// false. When the effect is enabled, the gravity in place before the change is captured
        /// first, and then a ZeroGStartEffect is created from it one tiny real-time delay after the
        /// script ends.
        /// </summary>
        public static void RoomMakeZeroG(bool effectEnabled, bool effectAffectsCharacters)
        {
            if(gameController != null)
            {
                if (effectEnabled)
                {
                    // This read must come before the assignment below. Otherwise the effect would
                    // receive the zero vector instead of the previous gravity.
                    Vector2D grav = gameController.StartGravity;
                    ScriptInstance.CurrentlyExecutingScript.AddPostScriptAction(() =>
                    {
                        // The delay is created in whichever scene is current when the post-script
                        // action runs, with a 0.001 second real-time tick. The effect is
                        // constructed inside that delay's callback.
                        SceneManager.CurrentScene.DelayManager.Create(0.001f, TimeType.RealTimeSeconds, (d) =>
                                                                                      {
                                                                                          new ZeroGStartEffect(grav, effectAffectsCharacters);
                                                                                      });
                    });
                }
                gameController.StartGravity = Vector2D.Zero;
            }
        }

        public static void RoomSetDoorsUsable(bool doorsUsable)
        {
            if(gameController != null)
            {
                gameController.CanUseDoors = doorsUsable;
            }
        }

        /// <summary>
        /// Low quality selects a 1/30 s physics step (about 0.0333 s) and normal quality 1/120 s
        /// (about 0.0083 s), so low quality runs four times fewer steps per second. The step is
        /// changed only while a controller is set, even though the controller itself is not used.
        /// </summary>
        public static void RoomSetPhysicsLowQuality(bool isLowQuality)
        {
            if(gameController != null)
            {
                float timeStep = isLowQuality ? (1f / 30f) : (1f / 120f);
                PhysicsManager.Core.SetPhysicsTimeStep(timeStep);
            }
        }

        /// <summary>
        /// Any running glitch interpolator is stopped first so that its callbacks stop writing. A
        /// zero time writes the end value into the value source at once, which needs a controller
        /// to have been assigned because the source is created only in the GameController setter.
        /// Otherwise a cosine-scaled interpolator is created after the script ends.
        /// </summary>
        public static void InterpolateGlitchFx(double startValue, double endValue, double time)
        {
            if(postFxGlitchAmountInterpolator != null)
            {
                postFxGlitchAmountInterpolator.Stop();
                postFxGlitchAmountInterpolator = null;
            }

            // If the time is zero, the interpolation is unnecessary.
            if(time == 0)
            {
                // This direct write also runs before any pending post-script action from an
                // earlier call, but such an action would still create its interpolator afterwards.
                postFxGlitchAmountScriptedValueSource.SetValue((float) endValue);
                return;
            }

            // Between this call and the end of the script the field stays null, so a second call
            // in the same script stops nothing, and both deferred actions then create
            // interpolators.
            ScriptInstance.CurrentlyExecutingScript.AddPostScriptAction(() => 
                                                            {
                                                                if(postFxGlitchAmountScriptedValueSource != null)
                                                                {
                                                                    postFxGlitchAmountInterpolator =
                                                                        SceneManager.CurrentScene.InterpolatorManager.Create
                                                                            ((float) startValue, (float) endValue, (float) time, false, interpolationStep =>
                                                                                          {
                                                                                              // Each step pushes the eased value into the scripted
                                                                                              // source, not into the controller property.
                                                                                              postFxGlitchAmountScriptedValueSource.SetValue(interpolationStep.Value);
                                                                                          }, interpolationEnd =>
                                                                                                 {
                                                                                                     // On completion the exact end value is written and
                                                                                                     // the field is cleared, so a later call has nothing
                                                                                                     // to stop.
                                                                                                     postFxGlitchAmountScriptedValueSource.SetValue((float) endValue);
                                                                                                     postFxGlitchAmountInterpolator = null;
                                                                                                 }, InterpolatorScales.Cosine);
                                                                }
                                                            });
        }

        /// <summary>
        /// Same stop, immediate-zero and deferred cosine pattern as the glitch function, but it
        /// writes PostFxSaturationFinalMultiplier on the controller. The zero-time path reads
        /// GameController without a null check, while the deferred path checks for null.
        /// </summary>
        public static void InterpolateSaturationFx(double startValue, double endValue, double time)
        {
            if(postFxSaturationInterpolator != null)
            {
                postFxSaturationInterpolator.Stop();
                postFxSaturationInterpolator = null;
            }

            // If the time is zero, the interpolation is unnecessary.
            if(time == 0)
            {
                // Immediate path: with time exactly 0 the multiplier jumps straight to the end
                // value.
                GameController.PostFxSaturationFinalMultiplier = (float) endValue;
                return;
            }

            ScriptInstance.CurrentlyExecutingScript.AddPostScriptAction(() => 
                                                            {
                                                                if(GameController != null)
                                                                {
                                                                    postFxSaturationInterpolator =
                                                                        SceneManager.CurrentScene.InterpolatorManager.Create
                                                                            ((float) startValue, (float) endValue, (float) time, false, interpolationStep =>
                                                                                          {
                                                                                              GameController.PostFxSaturationFinalMultiplier = interpolationStep.Value;
                                                                                          }, interpolationEnd =>
                                                                                                 {
                                                                                                     // The completion callback reads GameController
                                                                                                     // again, so it writes to whichever controller is
                                                                                                     // current when the interpolation ends.
                                                                                                     GameController.PostFxSaturationFinalMultiplier = (float) endValue;
                                                                                                     postFxSaturationInterpolator = null;
                                                                                                 }, InterpolatorScales.Cosine);
                                                                }
                                                            });
        }

        /// <summary>
        /// Identical pattern to InterpolateSaturationFx, applied to PostFxNoiseFinalBlendAmount.
        /// </summary>
        public static void InterpolateNoiseFx(double startValue, double endValue, double time)
        {
            if(postFxNoiseInterpolator != null)
            {
                postFxNoiseInterpolator.Stop();
                postFxNoiseInterpolator = null;
            }

            // If the time is zero, the interpolation is unnecessary.
            if(time == 0)
            {
                // Immediate path: with time exactly 0 the blend amount jumps straight to the end
                // value.
                GameController.PostFxNoiseFinalBlendAmount = (float) endValue;
                return;
            }

            ScriptInstance.CurrentlyExecutingScript.AddPostScriptAction(() => 
                                                            {
                                                                if(GameController != null)
                                                                {
                                                                    postFxNoiseInterpolator =
                                                                        SceneManager.CurrentScene.InterpolatorManager.Create
                                                                            ((float) startValue, (float) endValue, (float) time, false, interpolationStep =>
                                                                                          {
                                                                                              GameController.PostFxNoiseFinalBlendAmount = interpolationStep.Value;
                                                                                          }, interpolationEnd =>
                                                                                                 {
                                                                                                     // As for saturation, the completion callback writes
                                                                                                     // the exact end value and clears the field.
                                                                                                     GameController.PostFxNoiseFinalBlendAmount = (float) endValue;
                                                                                                     postFxNoiseInterpolator = null;
                                                                                                 }, InterpolatorScales.Cosine);
                                                                }
                                                            });
        }

        /// <summary>
        /// The rumble is added at once, not deferred, and only to input 0. Power and length are
        /// narrowed to float.
        /// </summary>
        public static void CreateRumble(double startPower, double lengthSeconds, bool fadeTowardsEnd, bool appearTowardsEnd)
        {
            GamepadRumble gamepadRumble = new GamepadRumble((float)startPower, (float)lengthSeconds, fadeTowardsEnd, appearTowardsEnd);
            InputManager.GetInput(0).GamepadRumbler.AddRumble(gamepadRumble);
        }

        /// <summary>
        /// Stores the threshold on the controller. Without a controller the call does nothing.
        /// </summary>
        public static void SetScreenshakeRumbleThreshold(double threshold)
        {
            if(GameController != null)
            {
                GameController.GamepadScreenshakeRumbleThreshold = (float) threshold;
            }
        }

        /// <summary>
        /// Compiles sourceCode into a new script and runs it after the current script ends, either
        /// at once or through a scene delay. A null or empty source logs a warning and does
        /// nothing. Negative delays are clamped, so -2 runs with no delay. Compilation happens
        /// inside the post-script action, not at call time.
        /// </summary>
        public static void ExecuteScriptWithDelay(string sourceCode, double delay, bool delayIsInGameTime)
        {
            if(string.IsNullOrEmpty(sourceCode))
            {
                Log.Write("ExecuteScriptWithDelay sourceCode parameter can't be null.", DebugLevel.Warning);
                return;
            }
            // Math.Max returns the literal 0 for any delay of 0 or below, so the exact comparison
            // with 0 below is reliable.
            var delayF = (float)System.Math.Max(0, delay);

            ScriptInstance.CurrentlyExecutingScript.AddPostScriptAction(() =>
                                                          {
                                                              ScriptInstance script = ScriptInstance.TryCreateScript(sourceCode);
                                                              if(delayF == 0)
                                                              {
                                                                  // Delay of zero: the new script runs as soon as the
                                                                  // post-script actions run, with a null argument.
                                                                  script.Execute(null);
                                                              }
                                                              else
                                                              {
                                                                  // The delayIsInGameTime flag decides the clock for
                                                                  // the delay, and the script executes once from the
                                                                  // delay callback.
                                                                  SceneManager.CurrentScene.DelayManager.Create(
                                                                      delayF, delayIsInGameTime, (_) => script.Execute(null));
                                                              }
                                                          });
        }

        /// <summary>
        /// Plays the given sound at the origin after the script ends. It passes the same fixed
        /// volume argument as PlayStreamSound, and the two functions behave identically.
        /// </summary>
        public static void PlaySound(ISound snd)
        {
            ScriptInstance.CurrentlyExecutingScript.AddPostScriptAction(() => SoundManager.Core.Play(snd, Vector3D.Zero, -1f));
        }

        public static void PlayStreamSound(ISound snd)
        {
            // Same deferred call as PlaySound, with the same position and volume arguments.
            ScriptInstance.CurrentlyExecutingScript.AddPostScriptAction(() => SoundManager.Core.Play(snd, Vector3D.Zero, -1f));
        }

        public static void FadeAllStreams(double fadeTimeInSeconds)
        {
            // Fades the ambient channel and the four music channels over the same time, with null
            // as the first argument. The fades start immediately, not after the script.
            SoundManager.Core.FadeOutStreams(null, SoundStreamChannel.Ambient, (float) fadeTimeInSeconds);
            SoundManager.Core.FadeOutStreams(null, SoundStreamChannel.Music0, (float) fadeTimeInSeconds);
            SoundManager.Core.FadeOutStreams(null, SoundStreamChannel.Music1, (float) fadeTimeInSeconds);
            SoundManager.Core.FadeOutStreams(null, SoundStreamChannel.Music2, (float) fadeTimeInSeconds);
            SoundManager.Core.FadeOutStreams(null, SoundStreamChannel.Music3, (float) fadeTimeInSeconds);
        }

        public static PlaySoundAtDelegate PlaySoundAt = PlaySoundAtFunc;

        /// <summary>
        /// The key is resolved when the function is called, and playback waits until the script
        /// ends. An unknown key gives a null sound, which the action skips without logging.
        /// Position and volume are narrowed to float, and speed is applied to the returned player
        /// right after Play.
        /// </summary>
        private static void PlaySoundAtFunc(string key, double volume, double speed, double x, double y, double z)
        {
            ISound snd = SoundManager.Get(key);
            ScriptInstance.CurrentlyExecutingScript.AddPostScriptAction(()=>
                                                          {
                                                              if(snd != null)
                                                              {
                                                                  ISoundPlayer sndPlayer = SoundManager.Core.Play(snd, new Vector3D((float)x, (float)y, (float)z), (float)volume);
                                                                  sndPlayer.PlaybackSpeed = (float)speed; 
                                                              }
                                                          });
        }

        public static PlaySoundWithFadeDelegate PlaySoundWithFade = PlaySoundWithFadeFunc;

        /// <summary>
        /// Like PlaySoundAtFunc, but it passes an extra true to Play, sets the pitch as
        /// PlaybackSpeed and then starts FadeIn. The fade therefore starts only after the playback
        /// speed is already set.
        /// </summary>
        private static void PlaySoundWithFadeFunc(string soundKey, double x, double y, double z, double volume, double fadeInTime, double pitch)
        {
            ISound snd = SoundManager.Get(soundKey);
            ScriptInstance.CurrentlyExecutingScript.AddPostScriptAction(() =>
            {
                if (snd != null)
                {
                    ISoundPlayer sndPlayer = SoundManager.Core.Play(snd, new Vector3D((float) x, (float) y, (float) z), (float) volume, true);
                    sndPlayer.PlaybackSpeed = (float) pitch;
                    sndPlayer.FadeIn((float)fadeInTime);
                }
            });
        }

        public static PlaySoundModulatedDelegate PlaySoundModulated = PlaySoundModulatedFunc;

        /// <summary>
        /// Defers the whole call. Key lookup and the volume and pitch envelope are handled by
        /// ModulatedSoundPlayer, and this function only narrows every number to float and builds
        /// the position vector.
        /// </summary>
        private static void PlaySoundModulatedFunc(string soundKey, double x, double y, double z, double targetVol, double fadeInTime, double defaultVolTime, double fadeOutTime, double startPitch, double defaultPitch, double endPitch)
        {
            ScriptInstance.CurrentlyExecutingScript.AddPostScriptAction(() =>
            {
                ModulatedSoundPlayer.PlaySound(soundKey, new Vector3D((float) x, (float) y, (float) z), (float) targetVol, (float) fadeInTime, (float) defaultVolTime,
                    (float) fadeOutTime, (float) startPitch, (float) defaultPitch, (float) endPitch);
            });
        }

        /// <summary>
        /// Forwards both shake amounts as floats. Without a controller the call does nothing.
        /// </summary>
        public static void SetCamShake(double posShake, double rotShake)
        {
            if(GameController != null)
            {
                GameController.SetCamShakeAmount((float) posShake, (float) rotShake);
            }
        }

        /// <summary>
        /// Sets the camera position at once from a float vector.
        /// </summary>
        public static void SetCameraPos(double x, double y, double z)
        {
            if(GameController != null)
            {
                GameController.SetCamPosition(new Vector3D((float) x, (float) y, (float) z));
            }
        }

        /// <summary>
        /// Forwards the flag to the controller's SetCameraControllable.
        /// </summary>
        public static void SetCameraControllable(bool isControllable)
        {
            if(GameController != null)
            {
                GameController.SetCameraControllable(isControllable);
            }
        }

        /// <summary>
        /// Stores the flag on the controller as TextlogCloseTrigger.
        /// </summary>
        public static void SetTextlogCloseTrigger(bool enabled)
        {
            if(GameController != null)
            {
                GameController.TextlogCloseTrigger = enabled;
            }
        }

        /// <summary>
        /// All three values are written together. Turning slow motion off still overwrites the
        /// stored interpolation speed and target speed with the given arguments.
        /// </summary>
        public static void SetForceSlowmotion(bool enabled, double interpolationSpeed, double targetSpeed)
        {
            if(GameController != null)
            {
                GameController.ForceSlowmotion = enabled;
                GameController.ForcedSlowmotionInterpolationSpeed = (float) interpolationSpeed;
                GameController.ForcedSlowmotionSpeed = (float) targetSpeed;
            }
        }

        /// <summary>
        /// Stores the flag on the controller as IsSlowmotionUsable.
        /// </summary>
        public static void SetSlowmotionUsable(bool isUsable)
        {
            if(GameController != null)
            {
                GameController.IsSlowmotionUsable = isUsable;
            }
        }

        /// <summary>
        /// Stores the flag on the controller as IsCutsceneAudioListenerEnabled.
        /// </summary>
        public static void SetCutsceneAudioListenerEnabled(bool isEnabled)
        {
            if(GameController != null)
            {
                GameController.IsCutsceneAudioListenerEnabled = isEnabled;
            }
        }

        /// <summary>
        /// Stores the flag on the controller as CanInteractMachines.
        /// </summary>
        public static void SetCanInteractMachines(bool canInteract)
        {
            if(GameController != null)
            {
                GameController.CanInteractMachines = canInteract;
            }
        }

        /// <summary>
        /// Stores the flag on the controller as CanRestartOnDeath.
        /// </summary>
        public static void SetCanRestartOnDeath(bool canRestart)
        {
            if(GameController != null)
            {
                GameController.CanRestartOnDeath = canRestart;
            }
        }

        /// <summary>
        /// The count is truncated, so 2.7 clones becomes 2. Negative values are not rejected here.
        /// </summary>
        public static void SetNumberOfClones(double count)
        {
            if(GameController != null)
            {
                GameController.numberOfClonesAvailable = (int) count;
            }
        }

        /// <summary>
        /// The two camera-morph delegates share one signature and differ only in the final true or
        /// false passed to CameraTransformationMorpher.Morph.
        /// </summary>
        public static CameraMorphDelegate MorphCamera = MorphCameraFunc;

        /// <summary>
        /// Morphs the current controller's camera to the given position and angle over the fade-in,
        /// hold and fade-out times, passing true as the last argument.
        /// </summary>
        private static void MorphCameraFunc(double x, double y, double z, double angle, double fadeInTime, double morphedTime, double fadeOutTime)
        {
            CameraTransformationMorpher.Morph(GameController, new Vector3D((float) x, (float) y, (float) z), (float) angle, (float) fadeInTime, (float) morphedTime, 
                (float)fadeOutTime, true);
        }

        public static CameraMorphDelegate MorphCamera2 = MorphCameraFuncFreeMovement;

        /// <summary>
        /// Same as MorphCameraFunc but passes false as the last argument.
        /// </summary>
        private static void MorphCameraFuncFreeMovement(double x, double y, double z, double angle, double fadeInTime, double morphedTime, double fadeOutTime)
        {
            CameraTransformationMorpher.Morph(GameController, new Vector3D((float) x, (float) y, (float) z), (float) angle, (float) fadeInTime, (float) morphedTime, 
                (float)fadeOutTime, false);
        }

        /// <summary>
        /// IDs below 1 are rejected because 0 is the player in GetScriptableCharacter. The id is
        /// truncated first, so 0.5 becomes 0 and is rejected. Reusing an ID that is already spawned
        /// makes Dictionary.Add throw an ArgumentException after the NPC has already been spawned.
        /// A null NPC from SpawnNPC is logged and not stored.
        /// </summary>
        public static void AddNPC(double id, double x, double y, bool hasItem, string customTextureNamePrefix)
        {
            int intId = (int) id;
            if(intId < 1)
            {
                Log.Write("add_npc id parameter must be at least 1.", DebugLevel.Warning);
                return;
            }
            IScriptableCharacter character = GameController.SpawnNPC((float) x, (float) y, hasItem, true, customTextureNamePrefix);
            if(character == null)
            {
                Log.Write("GameController.SpawnNPC returned null.", DebugLevel.Warning);
                return;
            }

            // The stored ID is how every character function below finds this NPC again until the
            // controller changes.
            spawnedCharacters.Add(intId, character);
        }

        /// <summary>
        /// This and the following per-character functions share one shape: resolve the ID (which
        /// logs on a miss), then act only when a character was found. Unless noted, they apply at
        /// once rather than after the script.
        /// </summary>
        public static void SetLightOn(double characterId, bool on, bool dimFast)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                character.SetLightOn(on, dimFast);
            }
        }

        /// <summary>
        /// Characters that do not implement ISwapperBulletCollidable are skipped without a log. The
        /// group is stored for swapper-shot collisions.
        /// </summary>
        public static void SetSwapperCollisionTriggerGroup(double characterId, string group)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                ISwapperBulletCollidable frozen = character as ISwapperBulletCollidable;
                if(frozen != null)
                {
                    frozen.TriggerGroupTriggeredOnSwapperCollision = group;
                }
            }
        }

        /// <summary>
        /// Same as the previous function but stores the group for hitscan collisions.
        /// </summary>
        public static void SetSwapperHitscanCollisionTriggerGroup(double characterId, string group)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                ISwapperBulletCollidable frozen = character as ISwapperBulletCollidable;
                if(frozen != null)
                {
                    frozen.TriggerGroupTriggeredOnSwapperHitscanCollision = group;
                }
            }
        }

        /// <summary>
        /// Both values are set together. The target node ID is truncated to int and stored even
        /// when force is false.
        /// </summary>
        public static void ForceAimItemToGroundAndMakeItemUnusable(double characterId, bool force, double forceAimTargetNodeId)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                character.ForceAimItemToGroundAndMakeItemUnusable = force;
                character.ForceAimTargetNodeId = (int) forceAimTargetNodeId;
            }
        }

        /// <summary>
        /// Stores the flag on the character as HeadFaceLightIntensityControlledByVoiceoverVolume.
        /// </summary>
        public static void SetHeadFaceLightIntensityControlledByVoiceoverVolume(double characterId, bool isControlled)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                character.HeadFaceLightIntensityControlledByVoiceoverVolume = isControlled;
            }
        }

        /// <summary>
        /// Stores the flag on the character as IsArmArmAnimationLowPassEnabled.
        /// </summary>
        public static void SetCharacterArmAnimationLowpassEnabled(double characterId, bool isEnabled)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                character.IsArmArmAnimationLowPassEnabled = isEnabled;
            }
        }

        /// <summary>
        /// Assigns the SetItemUsable property on the character.
        /// </summary>
        public static void SetItemUsable(double characterId, bool usable)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                character.SetItemUsable = usable;
            }
        }

        /// <summary>
        /// Stores the flag on the character as IsNotCollidedBySwapperShots.
        /// </summary>
        public static void SetNotCollidedBySwapperShots(double characterId, bool isNotCollided)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                character.IsNotCollidedBySwapperShots = isNotCollided;
            }
        }

        /// <summary>
        /// Stores the flag on the character as DontAutoanimateHandsIfHasItem.
        /// </summary>
        public static void SetDontAutomanimateHandsWithItems(double characterId, bool dontAutoAnimate)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                character.DontAutoanimateHandsIfHasItem = dontAutoAnimate;
            }
        }

        /// <summary>
        /// The offset is narrowed to float and passed to OffsetInZAxis.
        /// </summary>
        public static void OffsetCharacterZ(double characterId, double offset)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                character.OffsetInZAxis((float) offset);
            }
        }

        /// <summary>
        /// Forwards the flag to the character's SetBehavesLikeNormalClone.
        /// </summary>
        public static void SetBehavesLikeNormalClone(double characterId, bool enabled)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                character.SetBehavesLikeNormalClone(enabled);
            }
        }

        /// <summary>
        /// Forwards the flag to the character's SetCanRun.
        /// </summary>
        public static void SetCanRun(double characterId, bool can)
        {
            IScriptableCharacter character = GetScriptableCharacter((int)characterId);
            if(character != null)
            {
                character.SetCanRun(can);
            }
        }

        /// <summary>
        /// Turns scripted control of the character on or off through SetScriptingEnabled.
        /// </summary>
        public static void SetScriptedMovement(double characterId, bool enabled)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                character.SetScriptingEnabled(enabled);
            }
        }

        /// <summary>
        /// An unknown animation key is ignored without a warning. The start frame is truncated, so
        /// 12.9 starts at frame 12.
        /// </summary>
        public static void SetScriptedAnimation(double characterId, string animationKey, double startFrame, double fadeInTime)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                SkeletonAnimation animation = AnimationManager.GetSkeletonAnimation(animationKey);
                if(animation != null)
                {
                    character.SetScriptedAnimation(animation, (int) startFrame, (float) fadeInTime);
                }
            }
        }

        /// <summary>
        /// Like SetScriptedAnimation, but for the animation to use after stopping. An unknown key
        /// is ignored without a warning.
        /// </summary>
        public static void SetScriptedAnimationWhenStopped(double characterId, string animationKey)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                SkeletonAnimation animation = AnimationManager.GetSkeletonAnimation(animationKey);
                if(animation != null)
                {
                    character.SetScriptedAnimationWhenStopped(animation);
                }
            }
        }

        /// <summary>
        /// Forwards the speed as a float to the character's SetScriptedAnimationSpd.
        /// </summary>
        public static void SetScriptedAnimationSpd(double characterId, double spd)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                character.SetScriptedAnimationSpd((float) spd);
            }
        }

        /// <summary>
        /// Only the sign matters. Negative values face left, and zero or positive values face
        /// right, so -0.1 is left and 0 is right.
        /// </summary>
        public static void SetScriptedMovementFacingDirection(double characterId, double direction)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                FacingDirection dir = direction < 0 ? FacingDirection.Left : FacingDirection.Right;
                character.SetScriptedFacingDirection(dir);
            }
        }

        /// <summary>
        /// Same sign rule as SetScriptedMovementFacingDirection, applied to the facing used after
        /// the character stops.
        /// </summary>
        public static void SetScriptedMovementFacingDirectionAfterStopped(double characterId, double direction)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                FacingDirection dir = direction < 0 ? FacingDirection.Left : FacingDirection.Right;
                character.SetScriptedFacingDirectionAfterStopped(dir);
            }
        }

        /// <summary>
        /// Switches the character to scripted walking.
        /// </summary>
        public static void SetScriptedMovementWalking(double characterId)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                character.SetScriptedMovementWalking();
            }
        }

        /// <summary>
        /// Switches the character to scripted running.
        /// </summary>
        public static void SetScriptedMovementRunning(double characterId)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                character.SetScriptedMovementRunning();
            }
        }

        /// <summary>
        /// The four MovingUntil wrappers choose the two flags: the first is true for running and
        /// false for walking, and the third is true for greater-than and false for less-than. This
        /// one passes true, x, true.
        /// </summary>
        public static void SetScriptedMovementRunningUntilXGreaterThan(double characterId, double x)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                character.SetScriptedMovementMovingUntil(true, (float) x, true);
            }
        }

        /// <summary>
        /// Running until X is less than the given value: true, x, false.
        /// </summary>
        public static void SetScriptedMovementRunningUntilXLessThan(double characterId, double x)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                character.SetScriptedMovementMovingUntil(true, (float) x, false);
            }
        }

        /// <summary>
        /// Walking until X is greater than the given value: false, x, true.
        /// </summary>
        public static void SetScriptedMovementWalkingUntilXGreaterThan(double characterId, double x)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                character.SetScriptedMovementMovingUntil(false, (float) x, true);
            }
        }

        /// <summary>
        /// Walking until X is less than the given value: false, x, false.
        /// </summary>
        public static void SetScriptedMovementWalkingUntilXLessThan(double characterId, double x)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                character.SetScriptedMovementMovingUntil(false, (float) x, false);
            }
        }

        /// <summary>
        /// The boolean is true for greater-than and false for less-than. The trigger group is
        /// passed through unchecked.
        /// </summary>
        public static void SetScriptedMovementTriggerWhenXGreaterThan(double characterId, double x, string triggerGroup)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                character.SetScriptedMovementTriggerWhen((float) x, true, triggerGroup);
            }
        }

        /// <summary>
        /// Less-than version of the previous function, passing false.
        /// </summary>
        public static void SetScriptedMovementTriggerWhenXLessThan(double characterId, double x, string triggerGroup)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                character.SetScriptedMovementTriggerWhen((float) x, false, triggerGroup);
            }
        }

        /// <summary>
        /// Passes how long the jump button is held, in seconds, as a float.
        /// </summary>
        public static void SetScriptedMovementJump(double characterId, double buttonDownSeconds)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                character.SetScriptedMovementJump((float) buttonDownSeconds);
            }
        }

        /// <summary>
        /// Tells the character to stop its scripted movement.
        /// </summary>
        public static void SetScriptedMovementStop(double characterId)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                character.SetScriptedMovementStop();
            }
        }

        /// <summary>
        /// Forwards whether the character follows the main character's Y.
        /// </summary>
        public static void SetScriptedMovementFollowingMainCharacterY(double characterId, bool isFollowing)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                character.SetScriptedMovementFollowingMainCharacterY(isFollowing);
            }
        }

        /// <summary>
        /// The aim angle is in degrees, and both values are narrowed to float.
        /// </summary>
        public static void SetScriptedMovementAimAt(double characterId, double degreeAngle, double speed)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                character.SetScriptedMovementAimAt((float) degreeAngle, (float) speed);
            }
        }

        /// <summary>
        /// Forwards the aim speed as a float to SetScriptedMovementAimAuto.
        /// </summary>
        public static void SetScriptedMovementAimAuto(double characterId, double speed)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                character.SetScriptedMovementAimAuto((float) speed);
            }
        }

        /// <summary>
        /// Finds the first IScriptItem in the scene whose ItemId equals the truncated itemId and
        /// defers the pickup by this character until the script ends. The search stops at the first
        /// match, and if no item matches, nothing happens and nothing is logged.
        /// </summary>
        public static void SetScriptedMovementPickSwapper(double characterId, double itemId)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                foreach(Entity ent in SceneManager.CurrentScene.GetEntityList())
                {
                    IScriptItem scriptItem = ent as IScriptItem;
                    if(scriptItem != null && scriptItem.ItemId == (int) itemId)
                    {
                        ScriptInstance.CurrentlyExecutingScript.AddPostScriptAction(() =>
                                                                      {
                                                                          scriptItem.PickUpByCharacter(character);
                                                                      });
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The item ID is truncated to int and passed with the fade flag to SetDropSwapper.
        /// </summary>
        public static void SetScriptedMovementDropSwapper(double characterId, double itemIdForDroppedItem, bool fadesAway)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                character.SetDropSwapper((int) itemIdForDroppedItem, fadesAway);
            }
        }

        /// <summary>
        /// Unlike most movement setters, shooting is deferred until the script ends. The character
        /// reference is captured now, and the distance is narrowed when the action runs.
        /// </summary>
        public static void SetScriptedMovementShootSwapper(double characterId, double swapperShotTravelDistance)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                ScriptInstance.CurrentlyExecutingScript.AddPostScriptAction(() =>
                                                                   {
                                                                       character.SetScriptedMovementShootSwapper((float)swapperShotTravelDistance);
                                                                   });
            }
        }

        /// <summary>
        /// The two velocity values become one float Vector2D.
        /// </summary>
        public static void SetScriptedMovementDead(double characterId, bool isRagdollNotFaded, double velX, double velY)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                character.SetScriptedMovementDead(isRagdollNotFaded, new Vector2D((float) velX, (float) velY));
            }
        }

        /// <summary>
        /// Tells the character to fade out and remove itself.
        /// </summary>
        public static void SetScriptedMovementFadeOutAndRemove(double characterId)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                character.SetScriptedMovementFadeOutAndRemove();
            }
        }

        /// <summary>
        /// Moves the character to the given X and Y as floats.
        /// </summary>
        public static void PlayerSetPos(double characterId, double x, double y)
        {
            IScriptableCharacter character = GetScriptableCharacter((int) characterId);
            if(character != null)
            {
                character.SetPosition((float) x, (float) y);
            }
        }

        /// <summary>
        /// ID 0 resolves to the controller's player entity through an explicit cast, which throws
        /// InvalidCastException if that entity does not implement IScriptableCharacter. Every other
        /// ID, including negative ones, is looked up in the spawned-character map. Any miss logs a
        /// warning with the invariant-formatted ID and returns null.
        /// </summary>
        private static IScriptableCharacter GetScriptableCharacter(int id)
        {
            IScriptableCharacter character = null;
            if(id == 0)
            {
                character = (IScriptableCharacter)GameController.GetPlayerEntity();
            }
            else
            {
                spawnedCharacters.TryGetValue(id, out character);
            }
            if(character == null)
            {
                Log.Write("Could not get character with ID " + id.ToString(CultureInfo.InvariantCulture) + " on a script.", DebugLevel.Warning);
            }
            return character;
        }

        /// <summary>
        /// Defers MakeCollectable on the first script item whose ItemId equals the truncated
        /// itemId. No match does nothing and logs nothing.
        /// </summary>
        public static void MakeCollectableSwapper(double itemId)
        {
            foreach(Entity ent in SceneManager.CurrentScene.GetEntityList())
            {
                IScriptItem scriptItem = ent as IScriptItem;
                if(scriptItem != null && scriptItem.ItemId == (int) itemId)
                {
                    ScriptInstance.CurrentlyExecutingScript.AddPostScriptAction(() =>
                                                                      {
                                                                          scriptItem.MakeCollectable();
                                                                      });
                    break;
                }
            }
        }

        /// <summary>
        /// Same search as MakeCollectableSwapper, but it defers FadeAndRemoveNow on the match.
        /// </summary>
        public static void FadeOutSwapper(double itemId)
        {
            foreach(Entity ent in SceneManager.CurrentScene.GetEntityList())
            {
                IScriptItem scriptItem = ent as IScriptItem;
                if(scriptItem != null && scriptItem.ItemId == (int) itemId)
                {
                    ScriptInstance.CurrentlyExecutingScript.AddPostScriptAction(() =>
                                                                      {
                                                                          scriptItem.FadeAndRemoveNow();
                                                                      });
                    break;
                }
            }
        }

        /// <summary>
        /// Switches the physics body of every Physicalized entity in the group between static and
        /// dynamic. IsStatic and BodyType are always written as a pair so the two never disagree.
        /// Entities without a body, and entities that are not Physicalized, are skipped. A null or
        /// empty group does nothing.
        /// </summary>
        public static void PhysicalizedMakeStatic(string entityGroup, bool makeStatic)
        {
            if(string.IsNullOrEmpty(entityGroup))
            {
                return;
            }
            foreach(Entity ent in SceneManager.CurrentScene.GetEntityList())
            {
                // The static string.Equals compares safely even when an entity's group is null.
                if(string.Equals(entityGroup, ent.EntityGroup))
                {
                    Physicalized phys = ent as Physicalized;
                    if(phys != null)
                    {
                        if(phys.PhysicsBody != null)
                        {
                            if(makeStatic)
                            {
                                phys.PhysicsBody.IsStatic = true;
                                phys.PhysicsBody.BodyType = PhysicsBodyType.Static;
                            }
                            else
                            {
                                phys.PhysicsBody.IsStatic = false;
                                phys.PhysicsBody.BodyType = PhysicsBodyType.Dynamic;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the current terminal, or logs the shared warning when no terminal is set.
        /// </summary>
        public static void TerminalClear()
        {
            if(terminal == null)
            {
                WriteTerminalNullWarning();
                return;
            }
            terminal.Clear();
        }

        public static void TerminalAddText(double x, double y, double scale, string textKey)
        {
            if(terminal == null)
            {
                WriteTerminalNullWarning();
                return;
            }
            // The key is translated first. A null or empty translation is treated as a missing key
            // and logged with the key instead of adding empty text.
            string text = TranslationManager.Get(textKey);
            if(!string.IsNullOrEmpty(text))
            {
                terminal.AddText((float) x, (float) y, (float) scale, text);
            }
            else
            {
                Log.Write("Trying to add text with the non-existing translation key \"" + textKey + "\" to a terminal.", DebugLevel.Warning);
            }
        }

        public static void TerminalAddPicture(double x, double y, double scale, string textureKey)
        {
            if(terminal == null)
            {
                WriteTerminalNullWarning();
                return;
            }
            // A texture key that resolves to null is logged with the key. Otherwise the picture is
            // added at the given float position and scale.
            var tex = GraphicsManager.GetTexture(textureKey);
            if(tex != null)
            {
                terminal.AddPicture((float) x, (float) y, (float) scale, tex);
            }
            else
            {
                Log.Write("Trying to add a picture with the non-existing texture key \"" + textureKey + "\" to a terminal.", DebugLevel.Warning);
            }
        }

        /// <summary>
        /// Shared warning for every terminal function called while no terminal is set.
        /// </summary>
        private static void WriteTerminalNullWarning()
        {
            Log.Write("Trying to call a terminal function from a script when no terminal is current.", DebugLevel.Warning);
        }

        #region ProgressKeys

        /// <summary>
        /// The story key is truncated before storing, so 4.7 is added as 4. All progress-key
        /// functions act on the current profile immediately.
        /// </summary>
        public static void AddStoryProgressKey(double key)
        {
            ProfileManager.CurrentProfile.AddStoryProgressKey((int)key);
        }

        /// <summary>
        /// Adds the level key to the current profile.
        /// </summary>
        public static void AddLevelProgressKey(string key)
        {
            ProfileManager.CurrentProfile.AddLevelProgressKey(key);
        }

        /// <summary>
        /// Adds the general key to the current profile.
        /// </summary>
        public static void AddGeneralProgressKey(string key)
        {
            ProfileManager.CurrentProfile.AddGeneralProgressKey(key);
        }

        /// <summary>
        /// Adds the trigger key to the current profile.
        /// </summary>
        public static void AddTriggerProgressKey(string key)
        {
            ProfileManager.CurrentProfile.AddTriggerProgressKey(key);
        }

        /// <summary>
        /// Adds the item key to the current profile.
        /// </summary>
        public static void AddItemProgressKey(string key)
        {
            ProfileManager.CurrentProfile.AddItemProgressKey(key);
        }

        /// <summary>
        /// Adds the light-console interaction key to the current profile.
        /// </summary>
        public static void AddLightConsoleInteractionProgressKey(string key)
        {
            ProfileManager.CurrentProfile.AddLightConsoleInteractionProgressKey(key);
        }

        /// <summary>
        /// Adds the console interaction key to the current profile.
        /// </summary>
        public static void AddConsoleInteractionProgressKey(string key)
        {
            ProfileManager.CurrentProfile.AddConsoleInteractionProgressKey(key);
        }

        /// <summary>
        /// Reports the profile's own answer for whether the key is temporary.
        /// </summary>
        public static bool IsTempProgressKey(string key)
        {
            return ProfileManager.CurrentProfile.IsTempProgressKey(key);
        }

        /// <summary>
        /// The key is passed to the profile as a float, without truncation.
        /// </summary>
        public static bool GetStoryProgressKey(double key)
        {
            bool keyAvailable = ProfileManager.CurrentProfile.IsStoryProgressKeyAvailable((float) key);
            return keyAvailable;
        }

        /// <summary>
        /// The level check goes through IsLevelReached rather than a method named for the key.
        /// </summary>
        public static bool GetLevelProgressKey(string key)
        {
            return ProfileManager.CurrentProfile.IsLevelReached(key);
        }

        /// <summary>
        /// Asks the profile whether the general key is available.
        /// </summary>
        public static bool GetGeneralProgressKey(string key)
        {
            return ProfileManager.CurrentProfile.IsGeneralProgressKeyAvailable(key);
        }

        /// <summary>
        /// Asks the profile whether the trigger key is available.
        /// </summary>
        public static bool GetTriggerProgressKey(string key)
        {
            return ProfileManager.CurrentProfile.IsTriggerProgressKeyAvailable(key);
        }

        /// <summary>
        /// Asks the profile whether the item key is available.
        /// </summary>
        public static bool GetItemProgressKey(string key)
        {
            return ProfileManager.CurrentProfile.IsItemProgressKeyAvailable(key);
        }

        /// <summary>
        /// Asks the profile whether the light-console interaction key is available.
        /// </summary>
        public static bool GetLightConsoleInteractionProgressKey(string key)
        {
            return ProfileManager.CurrentProfile.IsLightConsoleInteractionProgressKeyAvailable(key);
        }

        /// <summary>
        /// Asks the profile whether the console interaction key is available.
        /// </summary>
        public static bool GetConsoleInteractionProgressKey(string key)
        {
            return ProfileManager.CurrentProfile.IsConsoleInteractionProgressKeyAvailable(key);
        }

        /// <summary>
        /// The value overloads for string, bool, byte, int, float, double and long are picked by
        /// the static type of the argument. Each one forwards to the profile's matching overload.
        /// </summary>
        public static void AddOrSetValueProgressKey(string progressKey, string value)
        {
            ProfileManager.CurrentProfile.AddOrSetValueProgressKey(progressKey, value);
        }

        public static void AddOrSetValueProgressKey(string progressKey, bool value)
        {
            ProfileManager.CurrentProfile.AddOrSetValueProgressKey(progressKey, value);
        }

        public static void AddOrSetValueProgressKey(string progressKey, byte value)
        {
            ProfileManager.CurrentProfile.AddOrSetValueProgressKey(progressKey, value);
        }

        public static void AddOrSetValueProgressKey(string progressKey, int value)
        {
            ProfileManager.CurrentProfile.AddOrSetValueProgressKey(progressKey, value);
        }

        public static void AddOrSetValueProgressKey(string progressKey, float value)
        {
            ProfileManager.CurrentProfile.AddOrSetValueProgressKey(progressKey, value);
        }

        public static void AddOrSetValueProgressKey(string progressKey, double value)
        {
            ProfileManager.CurrentProfile.AddOrSetValueProgressKey(progressKey, value);
        }

        public static void AddOrSetValueProgressKey(string progressKey, long value)
        {
            ProfileManager.CurrentProfile.AddOrSetValueProgressKey(progressKey, value);
        }

        /// <summary>
        /// Returns the stored value as a string, exactly as the profile reports it.
        /// </summary>
        public static string GetValueProgressKey(string progressKey)
        {
            string keyValue = ProfileManager.CurrentProfile.GetValueProgressKey(progressKey);
            return keyValue;
        }

        /// <summary>
        /// Typed getter. Reading a missing key or one of another type is handled by the profile.
        /// </summary>
        public static bool GetValueProgressKeyBool(string progressKey)
        {
            return ProfileManager.CurrentProfile.GetValueProgressKeyBool(progressKey);
        }

        /// <summary>
        /// Typed byte getter from the profile.
        /// </summary>
        public static byte GetValueProgressKeyByte(string progressKey)
        {
            return ProfileManager.CurrentProfile.GetValueProgressKeyByte(progressKey);
        }

        /// <summary>
        /// Typed int getter from the profile.
        /// </summary>
        public static int GetValueProgressKeyInt(string progressKey)
        {
            return ProfileManager.CurrentProfile.GetValueProgressKeyInt(progressKey);
        }

        /// <summary>
        /// Typed float getter from the profile.
        /// </summary>
        public static float GetValueProgressKeyFloat(string progressKey)
        {
            return ProfileManager.CurrentProfile.GetValueProgressKeyFloat(progressKey);
        }

        /// <summary>
        /// Typed double getter from the profile.
        /// </summary>
        public static double GetValueProgressKeyDouble(string progressKey)
        {
            return ProfileManager.CurrentProfile.GetValueProgressKeyDouble(progressKey);
        }

        /// <summary>
        /// Typed long getter from the profile.
        /// </summary>
        public static long GetValueProgressKeyLong(string progressKey)
        {
            return ProfileManager.CurrentProfile.GetValueProgressKeyLong(progressKey);
        }

        /// <summary>
        /// Removes the key through the profile's general RemoveProgressKey.
        /// </summary>
        public static void RemoveValueProgressKey(string progressKey)
        {
            ProfileManager.CurrentProfile.RemoveProgressKey(progressKey);
        }

        /// <summary>
        /// Asks the profile whether a value is stored under the key.
        /// </summary>
        public static bool GetValueProgressKeyExists(string progressKey)
        {
            return ProfileManager.CurrentProfile.GetValueProgressKeyExists(progressKey);
        }
        #endregion
    }
}
