using Autodesk.Geometry3D.Resources;
using System;

namespace Autodesk.Geometry3D
{
    /// <summary>
    /// Exception that is thrown when a scene is not a valid Embree scene
    /// </summary>
    public class InvalidEmbreeSceneException : Exception
    {
        /// <summary>
        /// Instantiates the exception with the message in the Resources folder: NotValidEmbreeScene
        /// </summary>
        public InvalidEmbreeSceneException() : base(Resource.NotValidEmbreeScene) 
        {
        }
    }
    
}
