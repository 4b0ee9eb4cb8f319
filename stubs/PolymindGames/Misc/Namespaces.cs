// Stand-in for PolymindGames namespaces that the game imports without using a type from them (framework).
namespace PolymindGames.CameraSystem { internal static class NamespaceMarker { } }
namespace PolymindGames.ImpactSystem { internal static class NamespaceMarker { } }
namespace PolymindGames.Interaction { internal static class NamespaceMarker { } }
namespace PolymindGames.ItemSystem { internal static class NamespaceMarker { } }
namespace PolymindGames.Localization { internal static class NamespaceMarker { } }
namespace PolymindGames.PopupSystem { internal static class NamespaceMarker { } }
namespace PolymindGames.PostProcessing { internal static class NamespaceMarker { } }
namespace PolymindGames.Procedural.WorldGeneration { internal static class NamespaceMarker { } }
namespace PolymindGames.SoundSystem { internal static class NamespaceMarker { } }
namespace PolymindGames.UserInterface { internal static class NamespaceMarker { } }
