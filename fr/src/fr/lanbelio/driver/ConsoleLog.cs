/*
 * Writes colored debug lines to the console, each tagged with a "Type.Method" label found by
 * walking the call stack. The public D overloads, Begin and End turn a frame offset into that
 * label through GetMethodName. The private D then prints the label, the message and an optional
 * BEGIN or END marker.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace fr.lanbelio.driver
{
    public class ConsoleLog
    {
        static readonly bool colorEnabled = true;

        private static void SetColor(ConsoleColor color)
        {
            if (!colorEnabled)
            {
                return;
            }
            Console.ForegroundColor = color;
        }

        private static void ResetColor()
        {
            if (!colorEnabled)
            {
                return;
            }
            Console.ResetColor();
        }

        /// <summary>
        /// Frame 0 is this method itself, which NoInlining keeps as a real frame, so frame 1+n lies
        /// n frames above its caller. A missing frame yields just ".".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetMethodName(int n)
        {
            var st = new StackTrace();
            MethodBase sf = st.GetFrame(1 + n)?.GetMethod();

            return $"{sf?.DeclaringType?.Name}.{sf?.Name}";
        }

        /// <summary>
        /// Adds one for this method's own frame: with fnNumber 0, GetMethodName(1) reads frame 2,
        /// which is the caller of D.
        /// </summary>
        public static void D(int fnNumber, string msg, bool isBegin = false, bool isEnd = false)
        {
            D(GetMethodName(fnNumber + 1), msg, isBegin, isEnd);
        }

        public static void D(string msg, bool isBegin = false, bool isEnd = false)
        {
            D(1, msg, isBegin, isEnd);
        }

        private static void D(string fnName, string msg, bool isBegin = false, bool isEnd = false)
        {
            string p;

            // When both flags are set, isBegin wins and only " BEGIN" is printed.
            if (isBegin)
            {
                p = " BEGIN";
            }
            else if (isEnd)
            {
                p = " END";
            }
            else
            {
                p = null;
            }

            SetColor(ConsoleColor.Red);
            Console.Write("C# ");
            SetColor(ConsoleColor.Yellow);
            Console.Write($"{fnName}: ");
            if (msg != null)
            {
                SetColor(ConsoleColor.Green);
                Console.WriteLine(msg);
            }

            if (p != null)
            {
                SetColor(ConsoleColor.Blue);
                Console.WriteLine(p);
            }

            ResetColor();
        }

        /// <summary>
        /// Passes fnNumber+1 so the label names the method that called Begin, not Begin itself.
        /// </summary>
        public static void Begin(int fnNumber = 0)
        {
            D(fnNumber + 1, null, true);
        }

        public static void End(int fnNumber = 0)
        {
            D(fnNumber + 1, null, false, true);
        }
    }
}
