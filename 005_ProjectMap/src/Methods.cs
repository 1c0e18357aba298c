/*
 * Validates digit-only text and builds a padded bounding box around MyGlobals.selPointList. The
 * box's bounds are written to the shared MyGlobals fields and returned as one string whose commas
 * are URL-encoded as %2C.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using System.Linq;
using System.Drawing.Imaging;
using Newtonsoft.Json;
using System.Net.Http;
namespace ProjectMap
{
    partial class Methods
    {
        public bool IsTextAllowed(string text)
        {
            // Allows only digits and control characters; an empty string returns true.
            foreach (char c in text.ToCharArray())
                if (!(Char.IsDigit(c) ||
                      Char.IsControl(c)))
                    return false;
            return true;
        }

        public string getBoundary(string Buffer)
        {
            // Max and Min throw if selPointList is empty, and int.Parse throws unless Buffer is an
            // integer.
            MyGlobals.maxX = MyGlobals.selPointList.Max(point => point.X);
            MyGlobals.maxY = MyGlobals.selPointList.Max(point => point.Y);
            MyGlobals.minX = MyGlobals.selPointList.Min(point => point.X);
            MyGlobals.minY = MyGlobals.selPointList.Min(point => point.Y);

            MyGlobals.maxX += int.Parse(Buffer);
            MyGlobals.maxY += int.Parse(Buffer);
            MyGlobals.minX -= int.Parse(Buffer);
            MyGlobals.minY -= int.Parse(Buffer);

            // A span under 100 grows by 50 on each side, e.g. minX 10 and maxX 60 become -40 and
            // 110.
            if (Math.Abs(MyGlobals.maxX - MyGlobals.minX) < 100)
            {
                MyGlobals.maxX += 50;
                MyGlobals.minX -= 50;
            }
            if (Math.Abs(MyGlobals.maxY - MyGlobals.minY) < 100)
            {
                MyGlobals.maxY += 50;
                MyGlobals.minY -= 50;
            }

            // The order is minX, minY, maxX, maxY.
            return MyGlobals.minX.ToString() + "%2C" + MyGlobals.minY.ToString() + "%2C" + MyGlobals.maxX.ToString() + "%2C" + MyGlobals.maxY.ToString();
        }


    }
}
