/*
 * Uses JNI to call EditUserConfig on the current Android activity, passing the filename and
 * saveMethod as Java strings.
 */
using System;
using UnityEngine;

public class FDebugFileEditor
{
    public static void Show(string filename, string saveMethod = null, string cancelMethod = null)
    {
        AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
        
        // The JNI signature must match the Java method: two String parameters returning
        // java.lang.Boolean.
        IntPtr methodID = AndroidJNIHelper.GetMethodID(activity.GetRawClass(), "EditUserConfig", "(Ljava/lang/String;Ljava/lang/String;)Ljava/lang/Boolean;");
        jvalue[] parameters = new jvalue[2];
        parameters[0].l = AndroidJNI.NewStringUTF(filename);
        parameters[1].l = AndroidJNI.NewStringUTF(saveMethod);
        IntPtr result = AndroidJNI.CallObjectMethod(activity.GetRawObject(), methodID, parameters);
        // The Boolean reply is never read; its local reference is released whenever one came back.
        if (result != IntPtr.Zero)
            AndroidJNI.DeleteLocalRef(result);
    }    
}
