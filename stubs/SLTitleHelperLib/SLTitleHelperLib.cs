// Stand-in for the maker's SLTitleHelperLib COM library: the title target that a project is
// initialised against, reporting its frame size and frame rate.
namespace SLTitleHelperLib
{
    public struct CTargetParams
    {
        public int m_DX;
        public int m_DY;
        public double m_FrameRate;
    }

    public interface ISLTitleTarget
    {
        CTargetParams GetTargetParams();
    }

    /// <summary>A target that reports the frame size and rate it was made with.</summary>
    public class TitleTargetStandIn : ISLTitleTarget
    {
        private CTargetParams _params;

        public TitleTargetStandIn(int dx, int dy, double frameRate)
        {
            _params.m_DX = dx;
            _params.m_DY = dy;
            _params.m_FrameRate = frameRate;
        }

        public CTargetParams GetTargetParams()
        {
            return _params;
        }
    }
}
