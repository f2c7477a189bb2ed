// Stand-in for Microsoft.WindowsMobile.Status.SystemState (Windows Mobile device state),
// with only the member PhotoAddin calls. The stand-in camera of stubs/Microsoft.WindowsMobile.Forms
// is always there, so CameraPresent is true.
namespace Microsoft.WindowsMobile.Status
{
    public static class SystemState
    {
        public static bool CameraPresent
        {
            // Always true in this stub, while the real property reports whether the device has a
            // camera.
            get { return true; }
        }
    }
}
