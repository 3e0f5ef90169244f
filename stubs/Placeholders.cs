// Stand-ins for the namespaces that Grabber imports and does not use: one empty type each,
// since C# refuses a using of a namespace that does not exist.
namespace Unity.Services.Multiplayer { class Placeholder { } }
namespace Unity.Services.Authentication { class Placeholder { } }
namespace Unity.Services.Core { class Placeholder { } }
namespace UnityEngine.UI { class Placeholder { } }
namespace TMPro { class Placeholder { } }
namespace Unity.Collections { class Placeholder { } }
namespace Unity.Netcode.Transports.UTP { class Placeholder { } }
