// Stand-in for ABP's Volo.Abp.Users: the signed-in user. The host or a test says who is signed in with
// CurrentUser.Change; the user stays for the current async flow.
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Users
{
    public interface ICurrentUser
    {
        bool IsAuthenticated { get; }

        Guid? Id { get; }

        string? UserName { get; }

        string? Name { get; }

        string[] Roles { get; }

        bool IsInRole(string roleName);
    }

    public class CurrentUser : ICurrentUser, ISingletonDependency
    {
        private sealed record UserInfo(Guid Id, string? UserName, string? Name, string[] Roles);

        private readonly AsyncLocal<UserInfo?> _current = new();

        public bool IsAuthenticated => _current.Value != null;

        public Guid? Id => _current.Value?.Id;

        public string? UserName => _current.Value?.UserName;

        public string? Name => _current.Value?.Name;

        public string[] Roles => _current.Value?.Roles ?? [];

        public bool IsInRole(string roleName) => Roles.Contains(roleName);

        public IDisposable Change(Guid id, string? userName, string? name = null, params string[] roles)
        {
            var previous = _current.Value;
            // In this stub Name falls back to userName; in ABP, Name comes only from the
            // given-name claim, with no such fallback.
            _current.Value = new UserInfo(id, userName, name ?? userName, roles);
            return new DisposeAction(() => _current.Value = previous);
        }
    }

    public static class CurrentUserExtensions
    {
        public static Guid GetId(this ICurrentUser currentUser)
        {
            return currentUser.Id ?? throw new InvalidOperationException("No user is signed in.");
        }
    }
}
