// Stand-in for the Android side of the game (outside code: the UnityPlayer activity reached through AndroidJavaClass/AndroidJavaObject).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace UnityEngine {
    public class AndroidJavaObject {
        internal readonly string className;
        public AndroidJavaObject(string className, params object[] args) { this.className = className; }
        /// <summary>
        /// Any method name is accepted, logged and answered from the fixed table in
        /// AndroidActivity; Unity throws when the Java object lacks the method.
        /// </summary>
        public void Call(string methodName, params object[] args) { Debug.Log("activity " + methodName + "(" + string.Join(", ", args) + ")"); AndroidActivity.Answer(methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return As<T>(AndroidActivity.Answer(methodName, args), methodName); }
        public void CallStatic(string methodName, params object[] args) { AndroidActivity.Answer(methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { return As<T>(AndroidActivity.Answer(methodName, args), methodName); }
        static T As<T>(object r, string methodName) {
            // A null answer also fails this test, so a typed call throws both for unlisted methods
            // and for null results; Unity returns null for a Java method that returns null.
            if (r is T t) return t;
            throw new Exception("java.lang.NoSuchMethodError: " + methodName);
        }
        public T GetStatic<T>(string fieldName) {
            if (className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity")
                return (T)(object)new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity");
            throw new Exception("java.lang.NoSuchFieldError: " + fieldName);
        }
        public void SetStatic<T>(string fieldName, T val) { AndroidActivity.Answer("set " + fieldName, new object[] { val }); }
    }

    public class AndroidJavaClass : AndroidJavaObject {
        public AndroidJavaClass(string className) : base(className) { }
    }

    // The game's activity on a device with no Google account, no payment and no ads. It answers getters at once
    // and sends results back as UnitySendMessage does: to the object named `receiver`, on the next frame.
    public static class AndroidActivity {
        public static string receiver = "Game";
        // The values of the package this activity belongs to.
        public static int market = 4;
        public static string versionName = "1.08.02", versionCode = "201501270";
        static readonly List<KeyValuePair<string, string>> messages = new List<KeyValuePair<string, string>>();

        internal static object Answer(string method, object[] args) {
            switch (method) {
                case "getMarket": return market;
                case "getVersionName": return versionName;
                case "getVersionCode": return versionCode;
                case "getLanguage": return CultureInfo.CurrentUICulture.Name.ToLowerInvariant();
                case "getFMS_ID": case "GetMyFriend": return "";
                case "IsRewardVideoAvailable": return false;
                case "GooglePlusSignIn": Send("GooglePlusSignInResult", ""); break;
                case "GooglePlusSignOut": Send("GooglePlusSignOutResult", ""); break;
                case "GooglePlusRevoke": Send("GooglePlusRevokeResult", ""); break;
                case "MakeMoney": Send("GoogleInAppResult", "\b-1\b"); break;
            }
            return null;
        }

        static void Send(string callback, string value) { lock (messages) messages.Add(new KeyValuePair<string, string>(callback, value)); }

        static void Deliver() {
            KeyValuePair<string, string>[] due;
            lock (messages) { due = messages.ToArray(); messages.Clear(); }
            foreach (KeyValuePair<string, string> m in due) {
                GameObject go = GameObject.Find(receiver);
                if (go != null) go.SendMessage(m.Key, m.Value, SendMessageOptions.DontRequireReceiver);
                else Debug.LogWarning("UnitySendMessage: no object named " + receiver + " for " + m.Key);
            }
        }

        [ModuleInitializer]
        internal static void Init() {
            Engine.BeforeFrame += Deliver;
            Engine.SceneCleared += () => { lock (messages) messages.Clear(); };
        }
    }
}
