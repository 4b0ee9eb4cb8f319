/// <summary>
/// Empty PropertyAttribute subclass that marks serialized fields and carries no data.
/// </summary>
public class NavMeshAgentAttribute : UnityEngine.PropertyAttribute
{}
