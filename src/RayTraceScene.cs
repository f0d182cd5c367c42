/*
 * Wraps an Embree scene handle, created as static or dynamic, and keeps a table of geometry ids
 * with an enabled flag for each.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;

namespace Autodesk.Geometry3D
{
    public class RayTraceScene
    {
        private readonly Dictionary<int, bool> geometries = new Dictionary<int, bool>();//geometry id - enableFlag

        /// <summary>
        /// get this scene's embree intptr
        /// </summary>
        public IntPtr SceneIntPtr { get; private set; }

        /// <summary>
        /// true if this scene is static, false if it is dynamic
        /// </summary>
        public bool IsStatic { get; private set; }

        public RayTraceScene( bool isStatic )
        {
            IsStatic = isStatic;
            SceneIntPtr = isStatic ? EmbreeApi.NewScene(SceneFlags.Coherent, TraversalFlags.Single) : EmbreeApi.NewScene( SceneFlags.Dynamic | SceneFlags.Coherent, TraversalFlags.Single);
            // A zero handle means scene creation failed, and CheckLastError is then called.
            if (SceneIntPtr == IntPtr.Zero)
                  EmbreeApi.CheckLastError();            
        }

        public IEnumerable<int> GeometryIdList
        {
            get
            {
                return geometries.Keys.AsEnumerable();
            }
        }
        public int AddGeometry(int geometryId)
        {
            // Dictionary.Add throws for an id already present; each new geometry starts out
            // enabled.
            geometries.Add(geometryId, true);

            return geometryId;
        }

        public void DeleteGeometry(int geometryId)
        {
            // Removing an unknown id does nothing.
            geometries.Remove(geometryId);
        }

        public bool IsGeometryEnabled(int geometryId)
        {
            // The indexer throws KeyNotFoundException for an unknown id.
            return geometries[geometryId];
        }

        public void UpdateGeometryState(int geomId, bool state)
        {
            // Setting through the indexer adds the id if it is absent.
            geometries[geomId] = state;
        }
    }
}
