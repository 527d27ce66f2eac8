using AvatarRun;

namespace HarderPlatformer
{
    /// <summary>
    /// This is a helper class to allow interfaces to make calls to the Camera
    /// Component and parts of the Camera Component to exchange with other
    /// components needing references to the Camera and similar objects.
    /// </summary>
    public class CameraService : ICameraService
    {
        private Camera camera;

        /// <summary>
        /// Basic constructor
        /// </summary>
        /// <param name="camera">The camera to use in this service.</param>
        public CameraService(Camera camera)
        {
            this.camera = camera;
        }

        /// <summary>
        /// Basic get method of camera.
        /// </summary>
        public Camera Camera
        {
            get { return camera; }
        }

        /// <summary>
        /// Casting operator that takes the camera service and returns a reference to the current camera. 
        /// </summary>
        /// <param name="cs">The CameraService.</param>
        /// <returns>Returns the camera itself, not the service.</returns>
        public static implicit operator Camera(CameraService cs)
        {
            return cs.Camera;
        }
    }
}
