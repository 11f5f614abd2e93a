// Stand-in of the few Unity engine types (namespace UnityEngine) that src/ uses.
using System;

namespace UnityEngine {

    public enum KeyCode {
        None = 0,
        Plus = 43,
        Minus = 45,
        Equals = 61,
        KeypadMinus = 269,
        KeypadPlus = 270
    }

    public struct Vector2 {
        public float x;
        public float y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public override string ToString() { return "(" + x.ToString("F2") + ", " + y.ToString("F2") + ")"; }
    }

    public static class Debug {
        /// <summary>
        /// Writes to standard error, unlike Unity's own log and console.
        /// </summary>
        public static void Log(object message) { Console.Error.WriteLine(message); }
    }
}
