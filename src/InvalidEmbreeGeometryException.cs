using System;
using Autodesk.Geometry3D.Resources;

namespace Autodesk.Geometry3D
{
    /// <summary>
    /// Exception that is thrown when geometry is not valid Embree geometry
    /// </summary>
    public class InvalidEmbreeGeometryException : Exception 
    {
        /// <summary>
        /// Instantiates the exception with the message in the Resources folder: NotValidEmbreeGeometry
        /// </summary>
        public InvalidEmbreeGeometryException() : base(Resource.NotValidEmbreeGeometry)
        {
        }
    }
}
