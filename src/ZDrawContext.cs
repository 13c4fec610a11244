/*
 * Caches one GL texture name per ZImage so each image is uploaded once. getTextureID returns the
 * stored name, or creates, uploads and records a new one, and checkErrors turns any pending GL
 * error into an exception.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using Tao.OpenGl;

#endregion

namespace ZViewer
{
    public class ZDrawContext
    {
        #region Texture

        public uint getTextureID(ZImage image)
        {
            uint id;
            if (_textureIDs.TryGetValue(image, out id))
            {
                return id;
            }
            id = createTextureID(image);
            _textureIDs[image] = id;
            return id;
        }

        private uint createTextureID(ZImage image)
        {
            uint id = 0;
            // The name is generated before the image loads into it, and the error check afterwards
            // also covers the upload.
            Gl.glGenTextures(1, out id);
            image.loadTexture(id);
            checkErrors();
            return id;
        }

        private Dictionary<ZImage, uint> _textureIDs =
            new Dictionary<ZImage, uint>();

        #endregion

        public void checkErrors()
        {
            int err = Gl.glGetError();
            if (err != Gl.GL_NO_ERROR)
            {
                throw new Exception("GL Error!!!");
            }
        }
    }
}
