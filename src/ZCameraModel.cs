/*
 * Holds a free-flying camera as two angles in radians plus a translation, changed by input deltas
 * and loaded into the OpenGL modelview matrix by bind. translate moves relative to the current
 * heading, so it reads the angles that rotate has changed.
 */
using System;
using Tao.OpenGl;

namespace ZViewer
{
    public class ZCameraModel
    {
        public void translate(float x, float z)
        {
            float cosX = (float)Math.Cos(_rotationX),
                cosY = (float)Math.Cos(_rotationY),
                sinX = (float)Math.Sin(_rotationX),
                sinY = (float)Math.Sin(_rotationY);
            
            // Sideways input x follows the heading's horizontal axis, while forward input z is
            // split across all three axes by both angles. With both angles zero, z=1 adds 30 to Z
            // only and x=1 subtracts 30 from X.
            _translateX += _translateGain * -x * cosX;
            _translateZ += _translateGain * -x * sinX;
            _translateX += _translateGain * -z * sinX * cosY;
            _translateY += _translateGain * z * sinY;
            _translateZ += _translateGain * z * cosX * cosY;
        }

        public void rotate(float x, float y)
        {
            _rotationX += x * _rotationGain;
            _rotationY += y * _rotationGain;
        }

        public void bind()
        {
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();
            // Angles are kept in radians, but glRotatef takes degrees, hence the 180/PI factor.
            Gl.glRotatef(_rotationY * 180 / (float)Math.PI, 1, 0, 0);
            Gl.glRotatef(_rotationX * 180 / (float)Math.PI, 0, 1, 0);
            Gl.glTranslatef(_translateX, _translateY, _translateZ);
        }

        // ---

        private float _rotationGain = 0.025f;
        private float _translateGain = 30;
        private float _rotationX;
        private float _rotationY;
        private float _translateX;
        private float _translateY;
        private float _translateZ;
    }
}
