/*
 * Declares an Entry subclass that adds no members of its own.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace ElvoNex.Components
{
    public class SelectableEntry : Entry
    {
    }
}
