/*
 * Wraps one Camera given at construction behind ICameraService, and converts implicitly so a
 * CameraService can be passed wherever a Camera is expected.
 */
using Microsoft.Xna.Framework;
using HarderPlatformer;

namespace AvatarRun
{
    public class CameraService: ICameraService
    {
        private Camera camera;

        public CameraService(Camera camera)
        {
            this.camera = camera;
        }

        public Camera Camera
        {
            get { return camera; }
        }

        /// <summary>
        /// Reads cs.Camera without a null check, so converting a null CameraService throws.
        /// </summary>
        public static implicit operator Camera(CameraService cs)
        {
            return cs.Camera;
        }
    }
}
