/*
 * Writes colored debug lines to the console, each prefixed with "C# " and the calling method's
 * class and method name, which is taken from the stack trace. The public d overloads and begin/end
 * pass a frame offset down, adding one for each wrapper so the reported name is the caller's. They
 * all reach the private d, which prints the message and an optional BEGIN or END marker.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace fr.lanbelio.driver
{
    public class Log
    {
        private static bool colorEnabled = true; // set to false for better rendering on consoles without color support

        private static void setColor(ConsoleColor color)
        {
            if (!colorEnabled)
                return;

            Console.ForegroundColor = color;
        }

        private static void resetColor()
        {
            if (!colorEnabled)
                return;

            Console.ResetColor();
        }


        //--------------

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetMethodName(int n)
        {
            // Frame 0 is GetMethodName itself, so n = 0 names its direct caller; NoInlining keeps
            // this method as its own frame.
            MethodBase? m = new StackTrace().GetFrame(1 + n)?.GetMethod();
            return m?.DeclaringType?.Name + "." + m?.Name; // class.method
        }


        public static void d(int fnNumber, string msg, bool isBegin = false, bool isEnd = false) // fn number here is 0 from "you", 1 from Log.d
        {
            d(GetMethodName(fnNumber + 1), msg, isBegin, isEnd); // 1 for Log.d
        }

        public static void d(string msg, bool isBegin = false, bool isEnd=false)
        {
            // Trace: caller → d(string) → d(int) → GetMethodName(2) reads frame 3, the caller.
            d(1, msg, isBegin, isEnd); // reference your method, not this one
        }

        private static void d(string fnName, string msg, bool isBegin = false, bool isEnd = false)
        {       
            String? s; // null is ok
            if (isBegin) s = " BEGIN";
            else if (isEnd) s = " END";
            else s = null;

            setColor(ConsoleColor.Red);
            Console.Write("C# ");

            setColor(ConsoleColor.Yellow);
            Console.Write(fnName + ": ");

            // begin and end pass null, so the marker prints right after the name on the same line.
            if (msg != null)
            {
                setColor(ConsoleColor.Green);
                Console.WriteLine(msg);
            }

            if (s != null)
            {
                setColor(ConsoleColor.Blue);
                Console.WriteLine(s);
            }

            resetColor();
        }

        public static void begin(int fnNumber=0)
        {
            d(fnNumber + 1, null, true);
        }

        public static void end(int fnNumber=0)
        {
            d(fnNumber + 1, null, false, true);
        }
    }
}
