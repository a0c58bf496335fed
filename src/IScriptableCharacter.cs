/*
 * Gives scripts control of a character, covering lighting, the running permission, animations,
 * facing, movement commands, aiming, swapper shots and drops, death, removal and teleport
 * animation. It ends with a block of settable switches. Several movement calls take a target X
 * together with an untilXGreater flag.
 */
using AdvanceMath;

namespace TE
{
    public interface IScriptableCharacter
    {
        void OffsetInZAxis(float offset);

        void SetLightOn(bool isOn, bool dimFast);

        void SetCanRun(bool can);

        void SetScriptingEnabled(bool enabled);

        void SetBehavesLikeNormalClone(bool enabled);

        /// <summary>
        /// Takes a start frame and a fade-in time, while SetScriptedAnimationWhenStopped takes only
        /// the animation.
        /// </summary>
        void SetScriptedAnimation(SkeletonAnimation animation, int startFrame, float fadeInTime);

        void SetScriptedAnimationWhenStopped(SkeletonAnimation animation);

        void SetScriptedAnimationSpd(float speed);

        void SetScriptedFacingDirection(FacingDirection direction);

        void SetScriptedFacingDirectionAfterStopped(FacingDirection faceDir);

        void SetScriptedMovementWalking();

        void SetScriptedMovementRunning();

        /// <summary>
        /// Takes the same targetX and untilXGreater pair as SetScriptedMovementTriggerWhen; that
        /// method takes a trigger group name where this one takes a running flag.
        /// </summary>
        void SetScriptedMovementMovingUntil(bool isRunning, float targetX, bool untilXGreater);

        void SetScriptedMovementTriggerWhen(float targetX, bool untilXGreater, string triggerGroup);

        void SetScriptedMovementJump(float buttonDownSeconds);

        void SetScriptedMovementStop();

        void SetScriptedMovementFollowingMainCharacterY(bool isFollowing);

        /// <summary>
        /// AimAt takes an angle in degrees and a speed, while AimAuto takes only the speed.
        /// </summary>
        void SetScriptedMovementAimAt(float degreeAngle, float speed);

        void SetScriptedMovementAimAuto(float speed);

        void SetScriptedMovementShootSwapper(float swapperShotTravelDistance);

        /// <summary>
        /// The dropped item id is an int, the same type as IScriptItem.ItemId.
        /// </summary>
        void SetDropSwapper(int itemIdForDroppedItem, bool fadesAway);

        /// <summary>
        /// The boolean chooses between the ragdoll and faded outcomes named in the parameter, and
        /// the Vector2D supplies a velocity.
        /// </summary>
        void SetScriptedMovementDead(bool isRagdollNotFaded, Vector2D velocityVec);

        void SetScriptedMovementFadeOutAndRemove();

        void PlayTeleportationAnimation();

        void SetPosition(float x, float y);

        /// <summary>
        /// Each of these is a settable switch, and ForceAimTargetNodeId is the only one that is not
        /// a bool.
        /// </summary>
        bool ForceAimItemToGroundAndMakeItemUnusable { get;set; }
        int ForceAimTargetNodeId { get;set; }
        bool SetItemUsable { get;set; }
        bool IsNotCollidedBySwapperShots { get;set; }
        bool DontAutoanimateHandsIfHasItem { get;set; }
        bool HeadFaceLightIntensityControlledByVoiceoverVolume { get; set; }
        bool IsArmArmAnimationLowPassEnabled {get;set;}

    }
}
