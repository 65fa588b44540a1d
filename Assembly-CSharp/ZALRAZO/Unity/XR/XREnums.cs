/*
 * Declares the shared enums for XR input, handedness, axes, sides, outlines, avatar gender,
 * controller mappings, ground origin, statistics display, container items, floor surfaces and
 * raycasting. Unnumbered members count up from zero in declaration order. Members written as `=
 * otherMember` are aliases that share that member's integer, so they add alternate spellings
 * without adding values.
 */
namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Members are unnumbered. Unity serializes enums as integers, so inserting or reordering
    /// members shifts values already stored in scenes and assets.
    /// </summary>
    public enum ButtonID
    {
        /// <summary>
        /// None is 0, so default(ButtonID) is None.
        /// </summary>
        None,
        Action,
        Release,
        Teleport,
        A,
        B,
        X,
        Y,
        AxisHorizontal,
        AxisVertical,
        AxisTrigger,
        AxisGrip,
        PadHorizontal,
        PadVertical,
        EscapeKey,
        SecondaryAction,
        Crouch,
        Sprint,
        StepBack,
        Scroll,
        Axis_LeftStick_Hroizontal,
        Axis_LeftStick_Vertical,
        Axis_RightStick_Hroizontal,
        Axis_RightStick_Vertical,
        Action_A,
        Action_SecondaryA,
        Action_B,
        Action_EscapeOptions,
        Stick_LeftAlt,
        Stick_RightAlt,
        Misc_ScrollDelta,
        Ducking,
        Joystick_Click,
        Touch,
        Button_A,
        PrimaryButton,
        Axis_Trigger,
        Axis_Grip,
        Action_SecondaryB,
        Action_Forward,
        Action_Back,
        Misc_ThirdPerson,
        Misc_ScrollNext,
        SecondaryTouch,
        Grab,
        SecondaryButton,
        Trigger,
        PrimaryTouch,
        Primary,
        Secondary,
        TriggerTips,
        TriggerTipsLeft,
        TriggerTipsRight,
        Thumbstick,
        Pad,
        Menu,
        LGrip,
        RGrip,
        Trackpad,
        Trackpad_LeftClick,
        Trackpad_RightClick,
        Trackpad_TopClick,
        Trackpad_BottomClick,
        Trackpad_LeftTouch,
        Trackpad_RightTouch,
        Trackpad_TopTouch,
        Trackpad_BottomTouch,
        PinchTrigger,
        TRIGGER_PRESS,
        TRIGGER,
        GRIP,
        ANY_BUTTON,
        ANY,
        THUMBSTICK_X,
        THUMBSTICK_Y,
        TELEPORT,
        FACTO,
        /// <summary>
        /// trigger, Trigger, TRIGGER and TriggerMain are separate members with different values,
        /// because C# enum names are case sensitive.
        /// </summary>
        trigger,
        start,
        Select,
        ButtonB,
        ButtonA,
        SecondaryShared,
        TriggerMain,
        TriggerBis,
        Joystick,
        PrimaryShared,
        ui_back,
    }

    public enum AnimationSpeed
    {
        Slower,
        Normal,
        Faster
    }

    public enum Handed
    {
        rightHanded,
        leftHanded
    }

    public enum Axis
    {
        horizontal,
        vertical,
        X,
        /// <summary>
        /// HORIZONTAL and VERTICAL alias 0 and 1, and X is 2. When a value has two names, ToString
        /// may return either one.
        /// </summary>
        HORIZONTAL = horizontal,
        VERTICAL = vertical,
    }

    public enum Side
    {
        Left,
        Right,
        /// <summary>
        /// The four extra names only alias Left (0) and Right (1), so Side still has two values.
        /// </summary>
        RIGHT = Right,
        LEFT = Left,
        left = Left,
        right = Right,
    }

    public enum OutlineMode
    {
        OutlineAll,
        OutlineVisible,
        OutlineHidden,
        OutlineAndSilhouette,
        SilhouetteOnly
    }

    public enum Gender
    {
        male,
        female,
        random,
        /// <summary>
        /// NotSet is 3 and Undefined is 4. The zero value is male, so an unset Gender reads as male
        /// rather than NotSet.
        /// </summary>
        NotSet,
        Undefined,
        Male = male,
        Female = female,
    }


    public enum Mapping
    {
        /// <summary>
        /// None is 0 and OpenXR is 11. Values follow declaration order, so a new mapping belongs at
        /// the end.
        /// </summary>
        None,
        KeyboardMouse,
        KeyboardPen,
        PSMoveSCP,
        Vive,
        Xbox360,
        OculusTouch,
        TouchScreen,
        FullMouse,
        FPS,
        Switch,
        OpenXR
    }

    public enum GroundOrigin
    {
        SystemCenter,
        TrackedHead,
        Head,
        Body,
        TrackingReference,
        Eyes,
        /// <summary>
        /// Aliases for SystemCenter (0) and TrackedHead (1).
        /// </summary>
        SYSTEM_CENTER = SystemCenter,
        TRACKED_HEAD = TrackedHead,
    }

    /// <summary>
    /// None is declared last, so default(StatisticView) is FPS, not None.
    /// </summary>
    public enum StatisticView
    {
        FPS,
        RenderingTime,
        Time,
        All,
        /// <summary>
        /// All is 3 and None is 4, with ElapsedTimeOnly, HideRenderingTime and HideFramerate at 5
        /// to 7.
        /// </summary>
        None,
        ElapsedTimeOnly,
        HideRenderingTime,
        HideFramerate,
    }

    /// <summary>
    /// The zero value is Dropped, so an unset field reads as Dropped.
    /// </summary>
    public enum ContainerItemState
    {
        Dropped,
        Placed,
        Stored,
        Handheld,
        InBothHands,
        Equipped,
        DropOff,
        Container,
        Dropping,
    }

    public enum ContainerItemAddResult
    {
        /// <summary>
        /// Failed is 0, so an unset result reads as a failure.
        /// </summary>
        Failed,
        Success,
        AlreadyStored
    }
    
    public enum FloorTypes
    {
        /// <summary>
        /// None is 0, so an unset surface means no floor type.
        /// </summary>
        None,
        Concrete,
        Grass,
        Snow,
        Sand,
        Dirt,
        Gravel,
        Water,
        Wood,
        Leaves,
        MetalSheets,
        Alu,
        HardMetal,
        Carpet
    }
    
    public enum RaycastPass
    {
        /// <summary>
        /// The enum has no Flags attribute. Both is 3 and equals Click | Grab numerically, but
        /// Manipulation (4) and later members are plain sequential values, not bit combinations.
        /// </summary>
        None,
        Click,
        Grab,
        Both,
        Manipulation,
        UserInterface,
        WorldInput,
        BeforeUI
    }

    /// <summary>
    /// None is zero here, so an unset field means neither Discard nor Force.
    /// </summary>
    public enum RaycastPermission
    {
        None,
        Discard,
        Force,
        /// <summary>
        /// Both aliases None (0), Forced aliases Force (2) and Forbidden aliases Discard (1).
        /// </summary>
        Both = None,
        Forced = Force,
        Forbidden = Discard,
    }

    /// <summary>
    /// The zero value is Locked, so it is the default.
    /// </summary>
    public enum BodyOrientation
    {
        Locked,
        Headed,
        TrackingReference,
        /// <summary>
        /// Head aliases Headed, value 1.
        /// </summary>
        Head = Headed,
    }
}
