// Namespaces that the scripts import but never use: MyBox (an editor-attribute package),
// UnityEngine.EventSystems and UnityEngine.Serialization. Nothing of them is called.
namespace MyBox { }
namespace UnityEngine.EventSystems { }
namespace UnityEngine.Serialization { }
