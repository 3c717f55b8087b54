/*
 * Selects Dynamo's own navigation or the added Alias-style bindings.
 */
namespace ClutchKeysViewExtension
{
    public enum NavigationSettings
    {
        Default = 0,
        Alias = 1
    }
}
