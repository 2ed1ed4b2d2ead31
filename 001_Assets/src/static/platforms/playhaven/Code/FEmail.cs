/*
 * Uses JNI to ask the current Android activity to compose an email with recipient, title, body, an
 * image file with a JPEG quality, and extra file attachments. sendMethod and cancelMethod are
 * passed as Java strings, and the activity's java.lang.Boolean reply is returned as a C# bool.
 */
using System;
using UnityEngine;

public class FEmail
{
    public static bool SendWithImageAndFiles(string recipient, string title, string body, string imageFilename, float jpgCompressionQuality, string[] additionalFiles, string sendMethod = null, string cancelMethod = null)
    {
        AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
        
        // The signature must match the Java method exactly: four strings, a float, a string array
        // and two strings, returning java.lang.Boolean.
        IntPtr methodID = AndroidJNIHelper.GetMethodID(activity.GetRawClass(), "EmailSendWithImageAndFiles", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;F[Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)Ljava/lang/Boolean;");
        IntPtr parameterArray = AndroidJNIHelper.ConvertToJNIArray(additionalFiles);
        jvalue[] parameters = new jvalue[8];
        parameters[0].l = AndroidJNI.NewStringUTF(recipient);
        parameters[1].l = AndroidJNI.NewStringUTF(title);
        parameters[2].l = AndroidJNI.NewStringUTF(body);
        parameters[3].l = AndroidJNI.NewStringUTF(imageFilename);
        parameters[4].f = jpgCompressionQuality;
        parameters[5].l = parameterArray;
        parameters[6].l = AndroidJNI.NewStringUTF(sendMethod);
        parameters[7].l = AndroidJNI.NewStringUTF(cancelMethod);
        IntPtr result = AndroidJNI.CallObjectMethod(activity.GetRawObject(), methodID, parameters);
        // The reply is a boxed Boolean, so its booleanValue method is called to get the primitive
        // value.
        IntPtr booleanValueID = AndroidJNIHelper.GetMethodID(AndroidJNI.FindClass("java/lang/Boolean"), "booleanValue", "()Z");
        return AndroidJNI.CallBooleanMethod(result, booleanValueID, new jvalue[0]);
    }
}
