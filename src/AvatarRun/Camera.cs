using System;

using Microsoft.Xna.Framework;

namespace AvatarRun
{
    /// <summary>
    /// Perspective look-at camera. Moving it, by MoveTo or by setting Position, pans the look
    /// target with it in X and Y while the target keeps its depth, so the camera keeps looking
    /// at the same plane (z = 0 in both games) from wherever it goes.
    /// </summary>
    public class Camera
    {
        /// <summary>
        /// A shakeAmount of 1 moves the view up to this many units each way, every Update.
        /// </summary>
        const float ShakeDistance = 0.05f;

        static Random random = new Random();

        Vector3 position = Vector3.Zero;
        Vector3 target = Vector3.Forward;
        Vector3 up = Vector3.Up;
        Vector3 destination = Vector3.Zero;
        Vector2 shake = Vector2.Zero;

        // The defaults suit HarderPlatformer, which sets neither: a 1280 by 720 screen and a
        // camera about 1270 units from what it draws. Avatar Dash sets its own.
        float fieldOfView = MathHelper.PiOver4;
        float aspectRatio = 1280f / 720f;
        float nearPlane = 10f;
        float farPlane = 10000f;

        Matrix view;
        Matrix projection;
        BoundingFrustum frustum = new BoundingFrustum(Matrix.Identity);

        /// <summary>
        /// How hard the view shakes: 0 is still, 1 moves it up to ShakeDistance each way.
        /// </summary>
        public float shakeAmount;

        /// <summary>
        /// The fraction of the way to the MoveTo destination covered per second. MoveTo sets it;
        /// 0 holds the camera where it is.
        /// </summary>
        public float cameraSpeed;

        public Camera()
        {
            UpdateProjection();
            UpdateView();
        }

        /// <summary>
        /// Setting it places the camera at once (no easing) and pans the target with it.
        /// </summary>
        public Vector3 Position
        {
            get { return position; }
            set
            {
                target.X += value.X - position.X;
                target.Y += value.Y - position.Y;
                position = value;
                destination = value;
                UpdateView();
            }
        }

        public Vector3 Target
        {
            get { return target; }
            set { target = value; UpdateView(); }
        }

        public Vector3 Up
        {
            get { return up; }
            set { up = value; UpdateView(); }
        }

        /// <summary>
        /// Unit vector from the camera toward its target.
        /// </summary>
        public Vector3 Direction
        {
            get { return Vector3.Normalize(target - position); }
        }

        /// <summary>
        /// Vertical field of view in radians.
        /// </summary>
        public float FieldOfView
        {
            get { return fieldOfView; }
            set { fieldOfView = value; UpdateProjection(); }
        }

        public float AspectRatio
        {
            get { return aspectRatio; }
            set { aspectRatio = value; UpdateProjection(); }
        }

        public float NearPlane
        {
            get { return nearPlane; }
            set { nearPlane = value; UpdateProjection(); }
        }

        public float FarPlane
        {
            get { return farPlane; }
            set { farPlane = value; UpdateProjection(); }
        }

        public Matrix View
        {
            get { return view; }
        }

        public Matrix Projection
        {
            get { return projection; }
        }

        /// <summary>
        /// The volume seen through View and Projection.
        /// </summary>
        public BoundingFrustum Frustum
        {
            get { return frustum; }
        }

        /// <summary>
        /// Sets where Update eases the camera to, and how fast (see cameraSpeed).
        /// </summary>
        public void MoveTo(Vector3 destination, float speed)
        {
            this.destination = destination;
            cameraSpeed = speed;
        }

        /// <summary>
        /// Eases the camera toward the MoveTo destination and picks a new shake offset.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            float amount = MathHelper.Clamp(cameraSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds, 0, 1);
            MoveWithTarget(Vector3.Lerp(position, destination, amount));

            shake.X = ((float)random.NextDouble() * 2 - 1) * shakeAmount * ShakeDistance;
            shake.Y = ((float)random.NextDouble() * 2 - 1) * shakeAmount * ShakeDistance;
            UpdateView();
        }

        /// <summary>
        /// Ends any move in progress at its destination.
        /// </summary>
        public void forceFinishMove()
        {
            MoveWithTarget(destination);
            UpdateView();
        }

        void MoveWithTarget(Vector3 newPosition)
        {
            target.X += newPosition.X - position.X;
            target.Y += newPosition.Y - position.Y;
            position = newPosition;
        }

        void UpdateView()
        {
            // The shake shifts the picture in the camera's own right and up directions.
            view = Matrix.CreateLookAt(position, target, up) * Matrix.CreateTranslation(shake.X, shake.Y, 0);
            frustum.Matrix = view * projection;
        }

        void UpdateProjection()
        {
            projection = Matrix.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlane, farPlane);
            frustum.Matrix = view * projection;
        }
    }
}
