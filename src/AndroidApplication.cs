/*
 * Reads device identifiers on Android by calling static Java methods of the ApplicationUtils class
 * through JNI. Each property first attaches the current thread to the Java VM and makes the call
 * only when the attach returns 0. AndroidId and GPSAdId keep a non-null result in a static field,
 * so later reads skip JNI. If the attach fails they return null and try again on the next read.
 * PhysicalAdress queries Java on every read and returns an empty string when the attach fails.
 */
using System;
using UnityEngine;

public class AndroidApplication {
    private static string mAndroidId = null;
    public static string AndroidId {
        get {
            if (mAndroidId == null) {
                if (AndroidJNI.AttachCurrentThread() == 0) {
                    IntPtr activityClass = AndroidJNI.FindClass("com/seabattle/uq/ApplicationUtils");
                    IntPtr mId = AndroidJNI.GetStaticMethodID(activityClass, "getAndroidId", "()Ljava/lang/String;");
                    mAndroidId = AndroidJNI.CallStaticStringMethod(activityClass, mId, new jvalue[0]);
                }
            }
            return mAndroidId;
        }
    }

    private static string mGPSAdId;
    public static string GPSAdId {
        get {
            if (mGPSAdId == null) {
                if (AndroidJNI.AttachCurrentThread() == 0) {
                    IntPtr activityClass = AndroidJNI.FindClass("com/seabattle/uq/ApplicationUtils");
                    IntPtr mId = AndroidJNI.GetStaticMethodID(activityClass, "getGPSAdId", "()Ljava/lang/String;");
                    mGPSAdId = AndroidJNI.CallStaticStringMethod(activityClass, mId, new jvalue[0]);
                }
            }
            return mGPSAdId;
        }
    }

    public static string PhysicalAdress {
        get {
            string address = string.Empty ;
            if ( AndroidJNI.AttachCurrentThread() == 0 ) {
                IntPtr  activityClass = AndroidJNI.FindClass( "com/seabattle/uq/ApplicationUtils");
                IntPtr  mId = AndroidJNI.GetStaticMethodID( activityClass , "getLocalMac" , "()Ljava/lang/String;" );
                address = AndroidJNI.CallStaticStringMethod( activityClass , mId , new jvalue[0] );
            }
            return address;
        }   
    }
}
