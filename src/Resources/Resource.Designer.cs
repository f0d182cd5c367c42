namespace Autodesk.Geometry3D.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Autodesk.Geometry3D.Resources.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ChannelAlreadyExists {
            get {
                return ResourceManager.GetString("ChannelAlreadyExists", resourceCulture);
            }
        }
        
        internal static string ChannelOfTypeHasIncorrectSize {
            get {
                return ResourceManager.GetString("ChannelOfTypeHasIncorrectSize", resourceCulture);
            }
        }
        
        internal static string ChannelTypeMustBeFaceVertex {
            get {
                return ResourceManager.GetString("ChannelTypeMustBeFaceVertex", resourceCulture);
            }
        }
        
        internal static string CornerIndexNotInRange {
            get {
                return ResourceManager.GetString("CornerIndexNotInRange", resourceCulture);
            }
        }
        
        internal static string EmbreeInvalidArgument {
            get {
                return ResourceManager.GetString("EmbreeInvalidArgument", resourceCulture);
            }
        }
        
        internal static string EmbreeInvalidIndicesArray {
            get {
                return ResourceManager.GetString("EmbreeInvalidIndicesArray", resourceCulture);
            }
        }
        
        internal static string EmbreeInvalidOperation {
            get {
                return ResourceManager.GetString("EmbreeInvalidOperation", resourceCulture);
            }
        }
        
        internal static string EmbreeOutOfMemory {
            get {
                return ResourceManager.GetString("EmbreeOutOfMemory", resourceCulture);
            }
        }
        
        internal static string EmbreeUnknownError {
            get {
                return ResourceManager.GetString("EmbreeUnknownError", resourceCulture);
            }
        }
        
        internal static string EmbreeUnsupportedCPU {
            get {
                return ResourceManager.GetString("EmbreeUnsupportedCPU", resourceCulture);
            }
        }
        
        internal static string InvalidSplineConstruction {
            get {
                return ResourceManager.GetString("InvalidSplineConstruction", resourceCulture);
            }
        }
        
        internal static string NotDynamicEmbreeScene {
            get {
                return ResourceManager.GetString("NotDynamicEmbreeScene", resourceCulture);
            }
        }
        
        internal static string NotQuadFacesList {
            get {
                return ResourceManager.GetString("NotQuadFacesList", resourceCulture);
            }
        }
        
        internal static string NotValidEmbreeGeometry {
            get {
                return ResourceManager.GetString("NotValidEmbreeGeometry", resourceCulture);
            }
        }
        
        internal static string NotValidEmbreeScene {
            get {
                return ResourceManager.GetString("NotValidEmbreeScene", resourceCulture);
            }
        }
        
        internal static string TriangleIndexListCountMustBeDivisibleByThree {
            get {
                return ResourceManager.GetString("TriangleIndexListCountMustBeDivisibleByThree", resourceCulture);
            }
        }
        
        internal static string TriangleIndexListCountMustBeDivisibleByThree1 {
            get {
                return ResourceManager.GetString("TriangleIndexListCountMustBeDivisibleByThree1", resourceCulture);
            }
        }
        
        internal static string UnableToConstructParameterDefinitionForThisType {
            get {
                return ResourceManager.GetString("UnableToConstructParameterDefinitionForThisType", resourceCulture);
            }
        }
        
        internal static string UnableToConstructParameterUIForThisType {
            get {
                return ResourceManager.GetString("UnableToConstructParameterUIForThisType", resourceCulture);
            }
        }
        
        internal static string UnableToConstructPlane {
            get {
                return ResourceManager.GetString("UnableToConstructPlane", resourceCulture);
            }
        }
        
        internal static string UnableToConstructUtilityArgumentForThisType {
            get {
                return ResourceManager.GetString("UnableToConstructUtilityArgumentForThisType", resourceCulture);
            }
        }
        
        internal static string UnableToConvertedNodeToMesh {
            get {
                return ResourceManager.GetString("UnableToConvertedNodeToMesh", resourceCulture);
            }
        }
        
        internal static string UnableToConvertedNodeToShape {
            get {
                return ResourceManager.GetString("UnableToConvertedNodeToShape", resourceCulture);
            }
        }
        
        internal static string UnableToCreateCompound {
            get {
                return ResourceManager.GetString("UnableToCreateCompound", resourceCulture);
            }
        }
        
        internal static string UnableToCreateEditableMesh {
            get {
                return ResourceManager.GetString("UnableToCreateEditableMesh", resourceCulture);
            }
        }
        
        internal static string UnableToCreateMeshWithoutTopologyChannel {
            get {
                return ResourceManager.GetString("UnableToCreateMeshWithoutTopologyChannel", resourceCulture);
            }
        }
        
        internal static string UnableToCreateNode {
            get {
                return ResourceManager.GetString("UnableToCreateNode", resourceCulture);
            }
        }
        
        internal static string UnabletoDecomposeMatrix {
            get {
                return ResourceManager.GetString("UnabletoDecomposeMatrix", resourceCulture);
            }
        }
        
        internal static string UnableToReplaceChannelName {
            get {
                return ResourceManager.GetString("UnableToReplaceChannelName", resourceCulture);
            }
        }
        
        internal static string ValidChannelExpected {
            get {
                return ResourceManager.GetString("ValidChannelExpected", resourceCulture);
            }
        }
        
        internal static string WrongNumberOfFaces {
            get {
                return ResourceManager.GetString("WrongNumberOfFaces", resourceCulture);
            }
        }
        
        internal static string WrongNumberOfVerticesInArray {
            get {
                return ResourceManager.GetString("WrongNumberOfVerticesInArray", resourceCulture);
            }
        }
    }
}
