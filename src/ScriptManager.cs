/*
 * Builds one shared Jint engine and exposes game actions to JavaScript by binding script-visible
 * names to static methods, mostly on ScriptFunctions. Init creates the engine, switches on its
 * security checks, grants a permission and registers the built-in names. RegisterFunction and
 * SetVariable then add further functions and globals to that same engine. Every member works
 * through the one static engine field, so Init has to run before any other call. Calling Init
 * again starts a fresh engine that no longer holds anything added earlier through RegisterFunction
 * or SetVariable.
 */
using System;
using System.Security;
using System.Security.Permissions;
using Jint;

namespace TE
{
    /// <summary>
    /// Because the class is static there is one script engine per process, and every caller
    /// reaching it through Engine sees whichever instance Init created last.
    /// </summary>
    public static class ScriptManager
    {
        /// <summary>
        /// Null until Init runs; RegisterFunction calls a method on it directly and throws a
        /// NullReferenceException if that happens first.
        /// </summary>
        static JintEngine engine;

        public static void Init()
        {
            // Assigning a new engine here replaces the previous one, so any extra functions or
            // parameters set on the old engine must be registered again after each Init.
            engine = new JintEngine();
            // Security checking is switched on before the permission is added; the
            // SecurityPermission built with AllFlags covers every flag of that permission type,
            // and it is the only permission granted in this method.
            engine.EnableSecurity();
            engine.AddPermission(new SecurityPermission(SecurityPermissionFlag.AllFlags));

            // save
            engine.SetFunction("save", new Action<string>(ScriptFunctions.SaveProfile));
            // Both save names take one string, but each binds its own ScriptFunctions method, so
            // scripts cannot use them interchangeably.
            engine.SetFunction("save_including_player_pos", new Action<string>(ScriptFunctions.SaveProfileIncludingPlayerPosition));

            // collectedorbs
            engine.SetFunction("collectedorbs_get", new Func<int>(ScriptFunctions.GetCollectedOrbCount));

            // camera
            engine.SetFunction("morph_camera", ScriptFunctions.MorphCamera);
            engine.SetFunction("morph_camera_free_movement", ScriptFunctions.MorphCamera2);
            // Wrapping a method in an explicit Action or Func fixes the parameter types the engine
            // sees; the delegate type has to match the method's signature, and for an overloaded
            // method it decides which overload is bound.
            engine.SetFunction("set_camera_shake", new Action<double, double>(ScriptFunctions.SetCamShake));

            // goto room
            engine.SetFunction("goto_room", new Action<string, double, double, bool>(ScriptFunctions.GoToRoom));

            // interpolate_property
            engine.SetFunction("interpolate_property", new Action<string, string, double, double, double>(ScriptFunctions.InterpolateProperty));

            // JavaScript has a single number type backed by a double, which is why most numeric
            // parameters in these bindings are declared double; set_death_target_room("lab", 2)
            // hands the string "lab" and the double 2.0 to SetDeathTargetRoom.
            engine.SetFunction("set_death_target_room", new Action<string, double>(ScriptFunctions.SetDeathTargetRoom));

            // Takes three numbers, while set_camera_controllable below takes only a bool.
            engine.SetFunction("set_camera_position", new Action<double, double, double>(ScriptFunctions.SetCameraPos));
            engine.SetFunction("set_camera_controllable", new Action<bool>(ScriptFunctions.SetCameraControllable));

            // textlog
            engine.SetFunction("set_textlog_close_trigger", new Action<bool>(ScriptFunctions.SetTextlogCloseTrigger));

            // slowmotion
            engine.SetFunction("set_force_slowmotion", new Action<bool, double, double>(ScriptFunctions.SetForceSlowmotion));
            // set_force_slowmotion above takes a bool and two numbers, while this one takes just a
            // bool.
            engine.SetFunction("set_slowmotion_usable", new Action<bool>(ScriptFunctions.SetSlowmotionUsable));

            engine.SetFunction("set_cutscene_audio_listener", new Action<bool>(ScriptFunctions.SetCutsceneAudioListenerEnabled));
            engine.SetFunction("set_can_interact_machines", new Action<bool>(ScriptFunctions.SetCanInteractMachines));
            engine.SetFunction("set_can_restart_on_death", new Action<bool>(ScriptFunctions.SetCanRestartOnDeath));
            // The only one-number setter in this group; the three entries above each take a single
            // bool.
            engine.SetFunction("set_number_of_clones", new Action<double>(ScriptFunctions.SetNumberOfClones));

            // enable/disable/fade etc all entities with a specific group
            engine.SetFunction("enable_entitygroup", new Action<string>(ScriptFunctions.EnableAllEntitiesInGroup));
            // The group entries take the group name as a string; the two fade variants take one
            // number after it.
            engine.SetFunction("disable_entitygroup", new Action<string>(ScriptFunctions.DisableAllEntitiesInGroup));
            engine.SetFunction("remove_entitygroup", new Action<string>(ScriptFunctions.RemoveAllEntitiesInGroup));
            engine.SetFunction("fade_entitygroup", new Action<string, double>(ScriptFunctions.FadeOutFadeableEntitiesInGroup));
            engine.SetFunction("fadein_entitygroup", new Action<string, double>(ScriptFunctions.FadeInFadeableEntitiesInGroup));

            // Each trigger entry takes a single string and returns nothing to the script.
            engine.SetFunction("trigger_triggergroup", new Action<string>(ScriptFunctions.TriggerTriggerGroup));
            engine.SetFunction("trigger_triggergroup_false", new Action<string>(ScriptFunctions.TriggerTriggerGroupFalse));
            engine.SetFunction("trigger_animatedskeleton", new Action<string>(ScriptFunctions.TriggerAnimatedSkeleton));

            // nodes
            engine.SetFunction("node_get_x", new Func<double, float>(ScriptFunctions.TargetNodeGetX));
            // The node getters are Func delegates, so unlike the Action entries their float result
            // is returned to the calling script, where it arrives as a number.
            engine.SetFunction("node_get_y", new Func<double, float>(ScriptFunctions.TargetNodeGetY));
            engine.SetFunction("node_get_z", new Func<double, float>(ScriptFunctions.TargetNodeGetZ));
            engine.SetFunction("node_get_angle", new Func<double, float>(ScriptFunctions.TargetNodeGetAngle));

            // attaching
            engine.SetFunction("attach_transformation", ScriptFunctions.AttachToEntityGroup);
            engine.SetFunction("attach_transformation_bone", ScriptFunctions.AttachToEntityGroupBone);
            // unattach_transformation takes only a string, unlike the two attach entries above it.
            engine.SetFunction("unattach_transformation", new Action<string>(ScriptFunctions.UnAttachFromEntityGroup));

            // room settings
            engine.SetFunction("room_make_zerog", new Action<bool, bool>(ScriptFunctions.RoomMakeZeroG));
            // room_make_zerog above takes two bools; the other room settings take one.
            engine.SetFunction("room_set_doors_usable", new Action<bool>(ScriptFunctions.RoomSetDoorsUsable));
            engine.SetFunction("room_set_physics_lowquality", new Action<bool>(ScriptFunctions.RoomSetPhysicsLowQuality));

            // postfx
            engine.SetFunction("glitch_fx", new Action<double, double, double>(ScriptFunctions.InterpolateGlitchFx));
            // saturation_fx and noise_fx share glitch_fx's shape of three numbers, each forwarding
            // to its own Interpolate method on ScriptFunctions.
            engine.SetFunction("saturation_fx", new Action<double, double, double>(ScriptFunctions.InterpolateSaturationFx));
            engine.SetFunction("noise_fx", new Action<double, double, double>(ScriptFunctions.InterpolateNoiseFx));
            // create_rumble takes two numbers followed by two bools, in that order.
            engine.SetFunction("create_rumble", new Action<double, double, bool, bool>(ScriptFunctions.CreateRumble));

            engine.SetFunction("set_rumble_threshold", new Action<double>(ScriptFunctions.SetScreenshakeRumbleThreshold));

            // immediate exec delayed
            engine.SetFunction("script_exec_delayed", new Action<string, double, bool>(ScriptFunctions.ExecuteScriptWithDelay));


            // sound_get is bound straight to SoundManager.Get rather than to ScriptFunctions; the
            // ISound it returns is the value a script passes back into sound_play or
            // sound_play_streamed, which each take one ISound.
            engine.SetFunction("sound_get", new Func<string, ISound>(SoundManager.Get));
            engine.SetFunction("sound_play", new Action<ISound>(ScriptFunctions.PlaySound));
            engine.SetFunction("sound_play_with_fade", ScriptFunctions.PlaySoundWithFade);
            engine.SetFunction("sound_play_at", ScriptFunctions.PlaySoundAt);
            engine.SetFunction("sound_play_streamed", new Action<ISound>(ScriptFunctions.PlayStreamSound));
            // Takes only a number and no sound object, unlike the entries just above.
            engine.SetFunction("sound_fade_streams", new Action<double>(ScriptFunctions.FadeAllStreams));
            engine.SetFunction("play_sound_modulated", ScriptFunctions.PlaySoundModulated);

            engine.SetFunction("pda_set_usable", new Action<bool>(ScriptFunctions.PdaSetUsable));

            // term_clear uses the NoParametersDelegate type instead of an Action; term_text and
            // term_pic share the shape of three numbers followed by a string.
            engine.SetFunction("term_clear", new NoParametersDelegate(ScriptFunctions.TerminalClear));
            engine.SetFunction("term_text", new Action<double, double, double, string>(ScriptFunctions.TerminalAddText));
            engine.SetFunction("term_pic", new Action<double, double, double, string>(ScriptFunctions.TerminalAddPicture));

            // add_npc takes three numbers, a bool and a string, in that order.
            engine.SetFunction("add_npc", new Action<double, double, double, bool, string>(ScriptFunctions.AddNPC));


            // Every scr_mov_ entry from here down takes a number as its first argument, followed
            // by the values for that call; scr_mov_set_can_run(1, true), for example, passes 1.0
            // and true to SetCanRun.
            engine.SetFunction("scr_mov_set_light_on", new Action<double, bool, bool>(ScriptFunctions.SetLightOn));

            engine.SetFunction("scr_mov_offset_z", new Action<double, double>(ScriptFunctions.OffsetCharacterZ));

            engine.SetFunction("scr_mov_set_behaves_like_clone", new Action<double, bool>(ScriptFunctions.SetBehavesLikeNormalClone));
            engine.SetFunction("scr_mov_set_can_run", new Action<double, bool>(ScriptFunctions.SetCanRun));

            engine.SetFunction("scr_mov_set_enabled", new Action<double, bool>(ScriptFunctions.SetScriptedMovement));
            engine.SetFunction("scr_mov_set_anim",
                new Action<double, string, double, double>(ScriptFunctions.SetScriptedAnimation));
            engine.SetFunction("scr_mov_set_anim_after_stop",
                new Action<double, string>(ScriptFunctions.SetScriptedAnimationWhenStopped));
            engine.SetFunction("scr_mov_set_anim_spd", new Action<double, double>(ScriptFunctions.SetScriptedAnimationSpd));
            engine.SetFunction("scr_mov_set_face", new Action<double, double>(ScriptFunctions.SetScriptedMovementFacingDirection));
            engine.SetFunction("scr_mov_set_face_after_stop", new Action<double, double>(ScriptFunctions.SetScriptedMovementFacingDirectionAfterStopped));

            engine.SetFunction("scr_mov_set_run", new Action<double>(ScriptFunctions.SetScriptedMovementRunning));
            // The run and walk targets come in greater and less pairs, each binding a separate
            // ScriptFunctions method with the same two-number shape.
            engine.SetFunction("scr_mov_set_run_until_x_greater",
                new Action<double, double>(ScriptFunctions.SetScriptedMovementRunningUntilXGreaterThan));
            engine.SetFunction("scr_mov_set_run_until_x_less", new Action<double, double>(ScriptFunctions.SetScriptedMovementRunningUntilXLessThan));

            engine.SetFunction("scr_mov_set_walk", new Action<double>(ScriptFunctions.SetScriptedMovementWalking));
            engine.SetFunction("scr_mov_set_walk_until_x_greater",
                new Action<double, double>(ScriptFunctions.SetScriptedMovementWalkingUntilXGreaterThan));
            engine.SetFunction("scr_mov_set_walk_until_x_less", new Action<double, double>(ScriptFunctions.SetScriptedMovementWalkingUntilXLessThan));

            // The trigger pair adds a string after the two numbers, forwarded along with them.
            engine.SetFunction("scr_mov_set_trigger_when_x_greater",
                new Action<double, double, string>(ScriptFunctions.SetScriptedMovementTriggerWhenXGreaterThan));
            engine.SetFunction("scr_mov_set_trigger_when_x_less", new Action<double, double, string>(ScriptFunctions.SetScriptedMovementTriggerWhenXLessThan));

            engine.SetFunction("scr_mov_set_jump", new Action<double, double>(ScriptFunctions.SetScriptedMovementJump));

            engine.SetFunction("scr_mov_set_following_main_character_y",
                new Action<double, bool>(ScriptFunctions.SetScriptedMovementFollowingMainCharacterY));

            engine.SetFunction("scr_mov_set_stop", new Action<double>(ScriptFunctions.SetScriptedMovementStop));

            // scr_mov_set_dead takes a number, a bool and two more numbers.
            engine.SetFunction("scr_mov_set_dead", new Action<double, bool, double, double>(ScriptFunctions.SetScriptedMovementDead));

            engine.SetFunction("scr_mov_set_aim_at", new Action<double, double, double>(ScriptFunctions.SetScriptedMovementAimAt));
            engine.SetFunction("scr_mov_set_aim_auto", new Action<double, double>(ScriptFunctions.SetScriptedMovementAimAuto));

            engine.SetFunction("scr_mov_set_pick_swapper", new Action<double, double>(ScriptFunctions.SetScriptedMovementPickSwapper));
            // Dropping takes an extra bool after the two numbers, while picking and shooting take
            // just the two numbers.
            engine.SetFunction("scr_mov_set_drop_swapper", new Action<double, double, bool>(ScriptFunctions.SetScriptedMovementDropSwapper));
            engine.SetFunction("scr_mov_set_shoot_swapper", new Action<double, double>(ScriptFunctions.SetScriptedMovementShootSwapper));

            engine.SetFunction("scr_mov_set_fadeout", new Action<double>(ScriptFunctions.SetScriptedMovementFadeOutAndRemove));

            // scr_mov_set_pos is bound to PlayerSetPos and takes three numbers.
            engine.SetFunction("scr_mov_set_pos", new Action<double, double, double>(ScriptFunctions.PlayerSetPos));

            engine.SetFunction("scr_mov_swapper_collision_triggergroup",
                new Action<double, string>(ScriptFunctions.SetSwapperCollisionTriggerGroup));
            engine.SetFunction("scr_mov_swapper_hitscan_collision_triggergroup",
                new Action<double, string>(ScriptFunctions.SetSwapperHitscanCollisionTriggerGroup));

            engine.SetFunction("scr_mov_set_force_aim_to_ground_and_make_item_unusable",
                new Action<double, bool, double>(ScriptFunctions.ForceAimItemToGroundAndMakeItemUnusable));
            engine.SetFunction("scr_mov_set_item_usable", new Action<double, bool>(ScriptFunctions.SetItemUsable));

            engine.SetFunction("scr_mov_set_not_collided_by_swapper_shots", new Action<double, bool>(ScriptFunctions.SetNotCollidedBySwapperShots));

            engine.SetFunction("scr_mov_set_dont_auto_anim_hands_with_item", new Action<double, bool>(ScriptFunctions.SetDontAutomanimateHandsWithItems));

            engine.SetFunction("scr_mov_set_head_face_light_intensity_controlled_by_vo",
                new Action<double, bool>(ScriptFunctions.SetHeadFaceLightIntensityControlledByVoiceoverVolume));

            engine.SetFunction("scr_mov_set_arm_animation_lowpass", new Action<double, bool>(ScriptFunctions.SetCharacterArmAnimationLowpassEnabled));

            // swapper functions
            engine.SetFunction("swapper_makecollectable", new Action<double>(ScriptFunctions.MakeCollectableSwapper));
            // The swapper entries take one number and bind separate methods.
            engine.SetFunction("swapper_fadeout", new Action<double>(ScriptFunctions.FadeOutSwapper));

            // physicalized_make_static takes a string and a bool rather than a leading number.
            engine.SetFunction("physicalized_make_static", new Action<string, bool>(ScriptFunctions.PhysicalizedMakeStatic));

            // Progress key functions
            engine.SetFunction("is_temp_progresskey", new Func<string, bool>(ScriptFunctions.IsTempProgressKey));

            // is_progress_story takes a number while the other is_progress_ checks take a string;
            // all of these return a bool to the script.
            engine.SetFunction("is_progress_story", new Func<double, bool>(ScriptFunctions.GetStoryProgressKey));
            engine.SetFunction("is_progress_level", new Func<string, bool>(ScriptFunctions.GetLevelProgressKey));
            engine.SetFunction("is_progress_general", new Func<string, bool>(ScriptFunctions.GetGeneralProgressKey));
            engine.SetFunction("is_progress_trigger", new Func<string, bool>(ScriptFunctions.GetTriggerProgressKey));
            engine.SetFunction("is_progress_item", new Func<string, bool>(ScriptFunctions.GetItemProgressKey));
            engine.SetFunction("is_progress_lightconsole", new Func<string, bool>(ScriptFunctions.GetLightConsoleInteractionProgressKey));
            engine.SetFunction("is_progress_consoleinteraction", new Func<string, bool>(ScriptFunctions.GetConsoleInteractionProgressKey));


            // The add_progress_ entries mirror the checks above, a number for story and a string
            // for the rest; note the console one is named add_progress_console, not
            // add_progress_consoleinteraction.
            engine.SetFunction("add_progress_story", new Action<double>(ScriptFunctions.AddStoryProgressKey));
            engine.SetFunction("add_progress_level", new Action<string>(ScriptFunctions.AddLevelProgressKey));
            engine.SetFunction("add_progress_general", new Action<string>(ScriptFunctions.AddGeneralProgressKey));
            engine.SetFunction("add_progress_trigger", new Action<string>(ScriptFunctions.AddTriggerProgressKey));
            engine.SetFunction("add_progress_item", new Action<string>(ScriptFunctions.AddItemProgressKey));
            engine.SetFunction("add_progress_lightconsole", new Action<string>(ScriptFunctions.AddLightConsoleInteractionProgressKey));
            engine.SetFunction("add_progress_console", new Action<string>(ScriptFunctions.AddConsoleInteractionProgressKey));

            // Each suffix pairs the key string with its own value type, and that delegate type
            // selects which AddOrSetValueProgressKey overload gets bound; the unsuffixed name
            // binds the (string, string) overload.
            engine.SetFunction("add_or_set_value_progress_key", new Action<string, string>(ScriptFunctions.AddOrSetValueProgressKey));
            engine.SetFunction("add_or_set_value_progress_key_bool", new Action<string, bool>(ScriptFunctions.AddOrSetValueProgressKey));
            engine.SetFunction("add_or_set_value_progress_key_byte", new Action<string, byte>(ScriptFunctions.AddOrSetValueProgressKey));
            engine.SetFunction("add_or_set_value_progress_key_int", new Action<string, double>(ScriptFunctions.AddOrSetValueProgressKey));
            engine.SetFunction("add_or_set_value_progress_key_float", new Action<string, float>(ScriptFunctions.AddOrSetValueProgressKey));
            engine.SetFunction("add_or_set_value_progress_key_double", new Action<string, double>(ScriptFunctions.AddOrSetValueProgressKey));
            engine.SetFunction("add_or_set_value_progress_key_long", new Action<string, long>(ScriptFunctions.AddOrSetValueProgressKey));

            // Each getter returns its value to the script in the type named by its suffix;
            // get_value_progress_key_exists returns a bool.
            engine.SetFunction("get_value_progress_key", new Func<string, string>(ScriptFunctions.GetValueProgressKey));
            engine.SetFunction("get_value_progress_key_bool", new Func<string, bool>(ScriptFunctions.GetValueProgressKeyBool));
            engine.SetFunction("get_value_progress_key_byte", new Func<string, byte>(ScriptFunctions.GetValueProgressKeyByte));
            engine.SetFunction("get_value_progress_key_int", new Func<string, int>(ScriptFunctions.GetValueProgressKeyInt));
            engine.SetFunction("get_value_progress_key_float", new Func<string, float>(ScriptFunctions.GetValueProgressKeyFloat));
            engine.SetFunction("get_value_progress_key_double", new Func<string, double>(ScriptFunctions.GetValueProgressKeyDouble));
            engine.SetFunction("get_value_progress_key_long", new Func<string, long>(ScriptFunctions.GetValueProgressKeyLong));
            engine.SetFunction("get_value_progress_key_exists", new Func<string, bool>(ScriptFunctions.GetValueProgressKeyExists));

            // remove_value_progress_key and remove_progress_key bind the same method, so either
            // name gives the same result.
            engine.SetFunction("remove_value_progress_key", new Action<string>(ScriptFunctions.RemoveValueProgressKey));
            engine.SetFunction("remove_progress_key", new Action<string>(ScriptFunctions.RemoveValueProgressKey));
        }

        /// <summary>
        /// Gives code in this assembly the same engine instance for calls this class does not wrap;
        /// it is null before Init.
        /// </summary>
        internal static JintEngine Engine { get { return engine; } }
        /// <summary>
        /// Starts false, and the private setter means only code inside ScriptManager can change it.
        /// </summary>
        public static bool IsExecutingScript { get; private set; }

        /// <summary>
        /// Logs the name and then binds the delegate on the current engine, so it has to be called
        /// after Init, and a later Init discards the binding.
        /// </summary>
        public static void RegisterFunction(string name, Delegate function)
        {
            Log.Write("Registering script function with name \"" + name + "\"");
            engine.SetFunction(name, function);
        }

        /// <summary>
        /// Binds a global value on the current engine under the given name.
        /// </summary>
        public static void SetVariable(string variableName, object value)
        {
            // Any exception from SetParameter, including the NullReferenceException raised when
            // Init has not run, is caught and only logged, so the caller gets no signal that the
            // variable was not set.
            try
            {
                engine.SetParameter(variableName, value);
            }
            catch (Exception e)
            {
                Log.Write("Error setting variable value in script engine: " + e.Message);
            }
        }

        /// <summary>
        /// A delegate shape for Interpolator factories: start and end values, a length, a game-time
        /// flag and callbacks for each step and for completion.
        /// </summary>
        public delegate Interpolator InterpolateDelegate(float start, float end, float length, bool usesGameTime, Action<Interpolator> step, Action<Interpolator> completed);

        /// <summary>
        /// The two Test overloads differ only by parameter type: the int one stores its value in a
        /// private field and the string one writes it to the console.
        /// </summary>
        public class testClass
        {
            int asd;
            public void Test(int value)
            {
                asd = value;   
            }
            public void Test(string value)
            {
                Console.WriteLine(value);
            }
        }

        /// <summary>
        /// A single shared testClass instance, created when ScriptManager's static fields are
        /// initialised.
        /// </summary>
        public static testClass instance = new testClass();
    }
}
