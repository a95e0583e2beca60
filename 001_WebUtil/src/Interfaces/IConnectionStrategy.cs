/*
 * Single check run by Connection.Available; custom implementations are registered through
 * Factory.RegisterCustomStrategy.
 */
namespace WebUtil.Interfaces
{
    public interface IConnectionStrategy
    {
        bool ConnectionAvailable();
    }
}
