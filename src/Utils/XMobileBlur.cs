using UnityEngine;

namespace Telnenex.SailCraft.Utils
{
    /// <summary>
    /// Blurred capture of what a camera sees, for the background behind pop-ups. The engine here
    /// renders nothing, so the capture is a blank quarter-screen RenderTexture.
    /// </summary>
    public static class XMobileBlur
    {
        private const int DOWNSAMPLE = 4;

        public static RenderTexture BlurTexture(UnityEngine.Camera camera)
        {
            return new RenderTexture(Screen.width / DOWNSAMPLE, Screen.height / DOWNSAMPLE, 0);
        }
    }
}
