// Stand-in for ArtificeToolkit's SerializedDictionary, a Dictionary that Unity's inspector can
// edit. Without an inspector it is a plain Dictionary.
using System.Collections.Generic;

namespace ArtificeToolkit.Runtime.SerializedDictionary
{
    public class SerializedDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
