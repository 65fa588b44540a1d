namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Members are unnumbered. Unity serializes enums as integers, so inserting or reordering
    /// members shifts values already stored in scenes and assets.
    /// </summary>
    public enum ButtonID
    {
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
        Scroll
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
        vertical
    }

    public enum Side
    {
        Left,
        Right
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
    }


    public enum Mapping
    {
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
        TrackedHead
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
        None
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
        Equipped
    }

    public enum ContainerItemAddResult
    {
        Failed,
        Success,
        AlreadyStored
    }
    
    public enum FloorTypes
    {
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
        None,
        Click,
        Grab
    }

    /// <summary>
    /// None is zero here, so an unset field means neither Discard nor Force.
    /// </summary>
    public enum RaycastPermission
    {
        None,
        Discard,
        Force
    }

    /// <summary>
    /// The zero value is Locked, so it is the default.
    /// </summary>
    public enum BodyOrientation
    {
        Locked,
        Headed,
    }
}
