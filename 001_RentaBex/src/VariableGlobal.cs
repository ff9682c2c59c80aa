/// <summary>
/// Holds two public static float values that any code can read or overwrite at runtime.
/// </summary>
public static class VariableGlobal
{
    public static float MinChanceToCloseValide = 0.001f;
    public static float MinBlockChanceToNegateAttack = 0.5f;
}
