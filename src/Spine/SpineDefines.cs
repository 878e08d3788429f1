/*
 * Core Spine enums and interfaces: blend, mix, position, spacing, rotate and texture-wrap modes,
 * updatable constraints with an order, renderer-object access, a texture loader, and bit-flag
 * transform modes.
 */
using System;

namespace Spine
{
    public enum BlendMode
    {
        Normal,
        Additive,
        Multiply,
        Screen
    }

    public interface IUpdatable
    {
        void Update();
    }

    public interface IConstraint : IUpdatable
    {
        int Order { get; }
    }

    public interface IHasRendererObject
    {
        object RendererObject { get; }
    }

    public enum MixDirection
    {
        In,
        Out
    }

    public enum MixPose
    {
        Setup,
        Current,
        CurrentLayered
    }

    public enum PositionMode
    {
        Fixed,
        Percent
    }

    public enum RotateMode
    {
        Tangent,
        Chain,
        ChainScale
    }

    public enum SpacingMode
    {
        Length,
        Fixed,
        Percent
    }

    public interface TextureLoader
    {
        void Load(AtlasPage page, string path);
        void Unload(object texture);
    }

    public enum TextureWrap
    {
        MirroredRepeat,
        ClampToEdge,
        Repeat
    }

    /// <summary>
    /// Bits combine: NoRotationOrReflection is 1, NoScale 2, NoScaleOrReflection 6 (2|4), and
    /// OnlyTranslation 7 sets all three bits, so a HasFlag(NoScale) check is true for 2, 6 and 7.
    /// </summary>
    [Flags]
    public enum TransformMode
    {
        Normal = 0,
        OnlyTranslation = 7,
        NoRotationOrReflection = 1,
        NoScale = 2,
        NoScaleOrReflection = 6
    }
}
