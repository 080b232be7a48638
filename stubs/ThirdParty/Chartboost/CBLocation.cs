// Stand-in for ChartboostSDK.CBLocation (Chartboost ads SDK): a named ad location; no ad is ever shown.
namespace ChartboostSDK
{
    public sealed class CBLocation
    {
        private readonly string m_Name;

        private CBLocation(string name) { m_Name = name; }

        public static CBLocation locationFromName(string name) => new CBLocation(name);

        public override string ToString() => m_Name;
    }
}
