// Namespaces the first commit's files import (here and in WFOReport) whose types all stand elsewhere;
// a namespace another assembly imports needs a type to exist in this one.
namespace ORWizard.View { }
namespace ORWizard.Methods { }
namespace ORWizard.Extensions { }
namespace ORWizard.Template { }
namespace ORWizard.Helpers { }
namespace ORWizard.Settings { }

namespace ORWizard.Checks3
{
    internal static class Checks3Namespace { }
}

namespace ORWizard.Helper.Commands
{
    internal static class CommandsNamespace { }
}
