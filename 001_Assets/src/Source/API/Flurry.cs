/*
 * Sends named analytics events to the Java FlurryAgent class through Unity's Android bridge.
 * Parameters come either as alternating key/value strings or as a dictionary. They are copied one
 * by one into a new java.util.HashMap, which is passed with the event name to the static logEvent
 * call and released when its using block ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FFlurry
{
    /// <summary>
    /// Created once, when the class is first used; every overload calls its static methods.
    /// </summary>
    private static AndroidJavaClass mFlurryAgent = new AndroidJavaClass("com.flurry.android.FlurryAgent");
    public FFlurry()
    {
    }

    public static void LogEvent(string name)
    {
        mFlurryAgent.CallStatic("logEvent", name);
    }

    public static void LogEvent(string name, params string[] keysAndValues)
    {
        // An odd count means a key without a value, so the whole event is dropped without logging.
        if (keysAndValues.Length % 2 != 0)
            return;
        using (AndroidJavaObject javaDictionary = new AndroidJavaObject("java.util.HashMap"))
        {
            // Looks up HashMap.put once, so every pair reuses the same method ID.
            IntPtr methodID = AndroidJNIHelper.GetMethodID(javaDictionary.GetRawClass(), "put", "(Ljava/lang/Object;Ljava/lang/Object;)Ljava/lang/Object;");
            object[] numArray = new object[2];
            // Steps by two: ("level", "3", "mode", "hard") puts level→3 and mode→hard; a repeated
            // key keeps its later value.
            for (int index = 0; index < keysAndValues.Length; index += 2)
            {
                using (AndroidJavaObject androidJavaObject1 = new AndroidJavaObject("java.lang.String", keysAndValues[index]))
                {
                    using (AndroidJavaObject androidJavaObject2 = new AndroidJavaObject("java.lang.String", keysAndValues[index + 1]))
                    {
                        numArray[0] = androidJavaObject1;
                        numArray[1] = androidJavaObject2;
                        AndroidJNI.CallObjectMethod(javaDictionary.GetRawObject(), methodID, AndroidJNIHelper.CreateJNIArgArray(numArray));
                    }
                }
            }
            mFlurryAgent.CallStatic("logEvent", name, javaDictionary);
        }
    }

    public static void LogEvent(string name, Dictionary<string, string> parameters)
    {
        using (AndroidJavaObject javaDictionary = new AndroidJavaObject("java.util.HashMap"))
        {
            IntPtr methodID = AndroidJNIHelper.GetMethodID(javaDictionary.GetRawClass(), "put", "(Ljava/lang/Object;Ljava/lang/Object;)Ljava/lang/Object;");
            object[] numArray = new object[2];
            // A null dictionary throws here, before the event is logged.
            foreach (KeyValuePair<string, string> parameter in parameters)
            {
                using (AndroidJavaObject androidJavaObject1 = new AndroidJavaObject("java.lang.String", parameter.Key))
                {
                    using (AndroidJavaObject androidJavaObject2 = new AndroidJavaObject("java.lang.String", parameter.Value))
                    {
                        numArray[0] = androidJavaObject1;
                        numArray[1] = androidJavaObject2;
                        AndroidJNI.CallObjectMethod(javaDictionary.GetRawObject(), methodID, AndroidJNIHelper.CreateJNIArgArray(numArray));
                    }
                }
            }
            mFlurryAgent.CallStatic("logEvent", name, javaDictionary);
        }
    }
}
