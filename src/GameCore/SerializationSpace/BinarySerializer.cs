using System;
using System.Collections;
using System.IO;
using Polenter.Serialization;
using UnityEngine;
using UnityEngine.Events;

namespace GameCore.SerializationSpace {
    /// <summary>
    /// Implements methods for serialization of objects between byte sequences.
    /// </summary>
    public static class BinarySerializer {
        /// <summary>
        /// Shared instance, rebuilt by Reset before every operation.
        /// </summary>
        private static SharpSerializer Serializer;
        private static CorutineStarterClass CorutineStarter;

        /// <summary>
        /// Initializes static fields.
        /// </summary>
        static BinarySerializer() {
            Reset();
        }

        /// <summary>
        /// Resets a state of the <see cref="BinarySerializer" />.
        /// </summary>
        private static void Reset() {
            // Assembly version, culture and public key token are left out of type names, so stored
            // data does not depend on them.
            SharpSerializerBinarySettings Settings = new SharpSerializerBinarySettings();
            Settings.IncludeAssemblyVersionInTypeName = false;
            Settings.IncludeCultureInTypeName = false;
            Settings.IncludePublicKeyTokenInTypeName = false;

            Serializer = new SharpSerializer(Settings);

            // Getting Instance creates the coroutine host GameObject if there is none.
            CorutineStarter = CorutineStarterClass.Instance;
        }

        /// <summary>
        /// Serializes a specified object to a byte sequence.
        /// </summary>
        /// <param name="input">The object to serialize.</param>
        /// <returns>A byte sequence that may be used for deserialization of the specified object.</returns>
        public static Byte[] Serialize(object input) {
            // Null input and serializer errors both return null, so a null result means failure.
            if (input == null) {
                Debug.LogError("input");
                return null;
            }
            Reset();
            try {
                using (MemoryStream memoryStream = new MemoryStream()) {
                    Serializer.Serialize(input, memoryStream);
                    return memoryStream.ToArray();
                }
            } catch (Exception ex) {
                Debug.LogError(ex);
                return null;
            }
        }

        /// <summary>
        /// Serializes a specified object to a string.
        /// </summary>
        /// <param name="input">The object to serialize.</param>
        /// <returns>A string that may be used for deserialization of the specified object.</returns>
        public static String SerializeToString(object input) {
            Byte[] Result = Serialize(input);
            // Base64 lets the bytes be stored as text; a null result passes through.
            return Result == null ? null : Convert.ToBase64String(Result);
        }

        /// <summary>
        /// Deserializes a specified byte sequence to an object.
        /// </summary>
        /// <param name="input">The byte sequence to deserialize.</param>
        /// <returns>A deserialized object.</returns>
        public static T Deserialize<T>(Byte[] input) {
            // Null or empty input returns default(T) without logging.
            if (input == null || input.Length == 0) {
                return default(T);
            }
            Reset();
            try {
                using (MemoryStream memoryStream = new MemoryStream(input)) {
                    // Any failure, including a cast to the wrong T, returns default(T).
                    return (T)Serializer.Deserialize(memoryStream);
                }
            } catch (Exception ex) {
                Debug.Log(ex);
                return default(T);
            }
        }

        /// <summary>
        /// Deserializes a specified string to an object.
        /// </summary>
        /// <param name="input">The string to deserialize.</param>
        /// <returns>A deserialized object.</returns>
        public static T Deserialize<T>(String input) {
            if (String.IsNullOrEmpty(input)) {
                Debug.LogError("input == null");
                return default(T);
            }
            // Invalid Base64 throws FormatException to the caller; only errors inside the byte
            // overload are caught.
            return Deserialize<T>(Convert.FromBase64String(input));
        }

        /// <summary>
        /// Asynchronous deserializes a specified string to an object.
        /// </summary>
        /// <param name="input">The string to deserialize.</param>
        /// <param name="doneAction">The action that is executed after deserialization is done.</param>
        /// <param name="failAction">The action that is executed if deserialization fails.</param>
        public static void AsyncDeserialize<T>(String input, Action<T> doneAction, Action<String> failAction = null) {
            // Runs as a coroutine on the host object; the work still happens on the main thread,
            // one frame later.
            Reset();
            CorutineStarter.StartCoroutine(AsyncDeserializeCoro(input, doneAction, failAction));
        }

        private static IEnumerator AsyncDeserializeCoro<T>(String input, Action<T> DoneAction, Action<String> FailAction) {
            string errorMessage = String.Empty;
            T result = default(T);
            if (String.IsNullOrEmpty(input)) {
                errorMessage = "input == null";
            } else {

                // Unity resumes a coroutine that yields a plain object on the next frame.
                yield return input;
                try {

                    // Invalid Base64 is caught here too, so it reaches the fail callback.
                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(input));
                    result = (T)Serializer.Deserialize(stream);
                } catch (Exception ex) {

                    errorMessage = ex.ToString();
                }
            }
            if (!String.IsNullOrEmpty(errorMessage)) {
                if (FailAction != null) {

                    // The failure callback is delayed half a second; the done callback runs at
                    // once.
                    yield return new WaitForSeconds(0.5f);
                    FailAction(errorMessage);
                }
            } else if (DoneAction != null) {
                DoneAction(result);
            }
            yield break;
        }
    }

    //has to be attached on GameObject to process courutine.
    public class CorutineStarterClass: MonoBehaviour {
        private static CorutineStarterClass instance;

        /// <summary>
        /// Unity's null check also treats a destroyed host as null, so a new one is created.
        /// </summary>
        public static CorutineStarterClass Instance {
            get {
                if (instance == null) {
                    instance = new GameObject("CorutineStarterClass").AddComponent<CorutineStarterClass>();
                }
                return instance;
            }
        }
    }
}
