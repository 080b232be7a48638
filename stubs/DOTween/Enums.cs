// Stand-in for DOTween's enums (DOTween): the values the game names, numbered as in DOTween so serialized values match.
namespace DG.Tweening
{
    public enum Ease
    {
        Unset = 0,
        Linear = 1,
        InSine = 2,
        OutSine = 3,
        InOutSine = 4,
        InQuad = 5,
        OutQuad = 6,
        InOutQuad = 7,
        InCubic = 8,
        OutCubic = 9,
        InOutCubic = 10,
        InQuart = 11,
        OutQuart = 12,
        InOutQuart = 13,
        InCirc = 20,
        OutCirc = 21,
        InOutCirc = 22,
        OutElastic = 24,
        InBack = 26,
        OutBack = 27,
        InOutBack = 28,
        InBounce = 29,
        OutBounce = 30
    }

    public enum UpdateType
    {
        Normal = 0,
        Late = 1,
        Manual = 3
    }

    public enum LoopType
    {
        Restart = 0,
        Yoyo = 1
    }

    public enum PathType
    {
        Linear = 0
    }

    public enum PathMode
    {
        Full3D = 1
    }

    public enum RotateMode
    {
        Fast = 0
    }
}
