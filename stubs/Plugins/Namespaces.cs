// Namespaces of plug-ins that the game's files name only in `using` lines, and of which it uses no type.
// Each holds one empty internal marker class, since a namespace without a type does not reach another assembly.
namespace Scoopy { internal static class NamespaceMarker { } }
namespace FormulaBase { internal static class NamespaceMarker { } }
namespace Brimedor { internal static class NamespaceMarker { } }
namespace corgisdk { internal static class NamespaceMarker { } }
namespace Entry.Common { internal static class NamespaceMarker { } }
namespace Entry.InputOutput { internal static class NamespaceMarker { } }
namespace P31RestKit { internal static class NamespaceMarker { } }
namespace Prime31 { internal static class NamespaceMarker { } }
namespace Yodo1 { internal static class NamespaceMarker { } }
namespace Yodo1SDK.KRConstant { internal static class NamespaceMarker { } }
namespace FastLinkedList { internal static class NamespaceMarker { } }
