// Stand-in for the GeneXus runtime (GeneXus.Classes): namespaces that the procedures import and
// from which they call nothing. Compiled into the procedures' own build (src/Intranetu8.csproj).
namespace GeneXus.Resources { }
namespace GeneXus.Metadata { }
