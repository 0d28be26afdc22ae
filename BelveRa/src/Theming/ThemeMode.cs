/*
 * Enumerates three theme modes: System, Light and Dark.
 */
namespace BelveRa.Theming;

public enum ThemeMode
{
    System,
    Light,
    Dark,
}
