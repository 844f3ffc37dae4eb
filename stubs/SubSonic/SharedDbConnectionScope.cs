// Stand-in for SubSonic 2's SharedDbConnectionScope: while it is open, every command of this
// thread runs on its one open connection.
using System;
using Npgsql;
using SubSonic.Utilities;

namespace SubSonic
{
    public class SharedDbConnectionScope : IDisposable
    {
        [ThreadStatic]
        private static NpgsqlConnection _current;

        public SharedDbConnectionScope()
        {
            _current = DataHelper.OpenConnection();
        }

        internal static NpgsqlConnection Current
        {
            get { return _current; }
        }

        public void Dispose()
        {
            _current.Dispose();
            _current = null;
        }
    }
}
