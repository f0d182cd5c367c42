using System;
using Autodesk.Geometry3D.Resources;

namespace Autodesk.Geometry3D
{
    /// <summary>
    /// Exception for when a scene is not a dynamic EMBREE scene
    /// </summary>
    public class NotDynamicEmbreeSceneException : Exception
    {
        /// <summary>
        /// Message text comes from the resource table.
        /// </summary>
        public NotDynamicEmbreeSceneException() : base(Resource.NotDynamicEmbreeScene) { }
    }
}
