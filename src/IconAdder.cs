/*
 * Delegate type for callbacks that take an icon and its text label.
 */
using System.Drawing;

namespace ZalroLia.PhotoManager
{
    public delegate void IconAdder(Icon icon, string label);
}
