// Stand-in for the Facebook SDK (Facebook.Unity): no network; initialisation answers at once and
// each app event is printed with its parameters.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Action onInitComplete)
        {
            IsInitialized = true;
            onInitComplete();
        }

        public static void ActivateApp() => Debug.Log("Facebook: app activated");

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null) =>
            Debug.Log("Facebook event: " + logEvent + (parameters == null ? "" : " " + string.Join(" ", parameters.Select(p => p.Key + "=" + p.Value))));
    }
}
