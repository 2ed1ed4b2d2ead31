// Stand-in for Unity's Android bridge (AndroidJavaClass, AndroidJavaObject, AndroidJNI, AndroidJNIHelper, jvalue):
// there is no Java VM here, so calls do nothing and answer the type's default value. A Java object asked for
// (e.g. "currentActivity") is an empty AndroidJavaObject, so chained calls answer defaults too.
using System;
using System.Runtime.InteropServices;

#pragma warning disable CS8981 // jvalue is Unity's own lower-case name

namespace UnityEngine
{
	[StructLayout(LayoutKind.Explicit)]
	public struct jvalue
	{
		[FieldOffset(0)] public bool z;
		[FieldOffset(0)] public int i;
		[FieldOffset(0)] public long j;
		[FieldOffset(0)] public float f;
		[FieldOffset(0)] public double d;
		[FieldOffset(0)] public IntPtr l;
	}

	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) { }
		/// <summary>
		/// Always a null pointer here, while in Unity this is the JNI reference to the Java object.
		/// </summary>
		public IntPtr GetRawObject() { return IntPtr.Zero; }
		public IntPtr GetRawClass() { return IntPtr.Zero; }
		public void Call(string methodName, params object[] args) { }
		public T Call<T>(string methodName, params object[] args) { return Answer<T>(); }
		public void CallStatic(string methodName, params object[] args) { }
		public T CallStatic<T>(string methodName, params object[] args) { return Answer<T>(); }
		public T GetStatic<T>(string fieldName) { return Answer<T>(); }
		public void Dispose() { }

		internal static T Answer<T>()
		{
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject("java.lang.Object");
			return default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	public static class AndroidJNI
	{
		public static IntPtr NewStringUTF(string bytes) { return IntPtr.Zero; }
		public static bool CallBooleanMethod(IntPtr obj, IntPtr methodID, jvalue[] args) { return false; }
		public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args) { return IntPtr.Zero; }
		public static void DeleteLocalRef(IntPtr obj) { }
		public static IntPtr FindClass(string name) { return IntPtr.Zero; }
	}

	public static class AndroidJNIHelper
	{
		public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature) { return IntPtr.Zero; }
		public static IntPtr ConvertToJNIArray(Array array) { return IntPtr.Zero; }
		/// <summary>
		/// Each slot is a zeroed jvalue whatever the argument is, while Unity's version fills each
		/// slot from its argument.
		/// </summary>
		public static jvalue[] CreateJNIArgArray(object[] args) { return new jvalue[args.Length]; }
	}
}
