/// <summary>
/// Battle pass track a reward is on: free for everyone, or premium for holders of the pass.
/// </summary>
public enum BPItemType
{
    Free = 0,
    Premium = 1,
}
