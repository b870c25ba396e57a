using UnityEngine;
using UnityEngine.SceneManagement;

namespace TapjoyUnity
{
    public class TapjoyCallbacksSample : TapjoyRuntimeCallbacks
    {
        // Manually overriding this virtual method appears to be necessary for Tapjoy's
        // Fyber integration to work properly.
        public override string GetFyberUserId()
        {
            // Returns an empty ID on purpose; this override has to exist.
            return string.Empty;
        }
    }
}
