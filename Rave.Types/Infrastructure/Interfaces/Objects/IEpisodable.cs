namespace Rave.Types.Infrastructure.Interfaces.Objects
{
    /// <summary>
    /// Something that belongs to an episode of the game.
    /// </summary>
    public interface IEpisodable
    {
        string Episode { get; }
    }
}
