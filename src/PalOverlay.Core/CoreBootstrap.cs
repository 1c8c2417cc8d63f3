/*
 * Declares an empty public class with no members in the core namespace.
 */
namespace PalOverlay.Core;

public class CoreBootstrap
{
}
