/*
 * Invokes non-public members through reflection as the framework would, and renders controls to
 * bitmaps so that tests can count matching pixels.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// Calls protected handlers the way the framework would, and reads rendered pixels.
    /// </summary>
    static class Helpers
    {
        /// <summary>
        /// Walks from the runtime type up through its base types, declared members only, so the
        /// most derived method with that name and parameter count is the one called. Argument types
        /// are not checked before Invoke, and no match throws MissingMethodException.
        /// </summary>
        public static object Call(object target, string name, params object[] args)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == args.Length)
                        return m.Invoke(target, args);
            throw new MissingMethodException(target.GetType().Name, name);
        }

        /// <summary>
        /// Draws the whole control, sized Width by Height, into a new bitmap through DrawToBitmap.
        /// </summary>
        public static Bitmap Render(Control control)
        {
            Bitmap bitmap = new Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bitmap, new Rectangle(0, 0, control.Width, control.Height));
            return bitmap;
        }

        /// <summary>
        /// The area is clipped to the bitmap, so a rectangle reaching past its edges counts only
        /// the overlap, and no overlap gives 0.
        /// </summary>
        public static int Count(Bitmap bitmap, Rectangle area, Func<Color, bool> match)
        {
            int count = 0;
            for (int x = Math.Max(0, area.Left); x < Math.Min(bitmap.Width, area.Right); x++)
                for (int y = Math.Max(0, area.Top); y < Math.Min(bitmap.Height, area.Bottom); y++)
                    if (match(bitmap.GetPixel(x, y)))
                        count++;
            return count;
        }

        public static int Count(Bitmap bitmap, Func<Color, bool> match)
        {
            return Count(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height), match);
        }

        /// <summary>
        /// Dark when the three channels add up to less than 200; (100, 60, 30) sums to 190 and
        /// counts. Alpha is ignored.
        /// </summary>
        public static bool Dark(Color c)
        {
            return c.R + c.G + c.B < 200;
        }
    }
}
