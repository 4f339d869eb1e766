/*
 * Hands out one shared LINQ to SQL context per local database, created on first request and kept
 * in static fields for reuse. When the database file is absent, the bundled copy is placed in
 * isolated storage through ISHelper.MoveReferenceFile before the context is returned.
 */
using System.IO.IsolatedStorage;
using ECalendarClassLibrary.Model;

namespace ECalendarClassLibrary.Helper
{
    //QW统一DataContext休眠的Connection对象接口
    public sealed class InstanceHelper
    {
        private static UserDataContext userContext;
        private static FenbedorDataContext etouchContext;
        public static FenbedorDataContext GetFenbedorDataContext()
        {
            if (etouchContext == null)
            {
                etouchContext = new FenbedorDataContext(FenbedorDataContext.DBConnectionString);
                if (!etouchContext.DatabaseExists())
                {
                    ISHelper ish = new ISHelper();
                    ish.MoveReferenceFile(ConstBase.ETOUCH_DBNAME);
                }
            }
            return etouchContext;
        }

        public static UserDataContext GetUserDataContext()
        {
            if (userContext == null)
            {
                userContext = new UserDataContext(UserDataContext.DBConnectionString);
                if (!userContext.DatabaseExists())
                {
                    ISHelper ish = new ISHelper();
                    ish.MoveReferenceFile(ConstBase.APPUSER_DBNAME);
                }
            }
            return userContext;
        }
        /// <summary>
        /// The finalizer runs only for an instance of this class; it disposes both shared contexts
        /// and nulls them, so the next Get call builds new ones.
        /// </summary>
        ~InstanceHelper()
        {
            if (etouchContext != null)
            {
                etouchContext.Dispose();
                etouchContext = null;
            }
            if (userContext != null)
            {
                userContext.Dispose();
                userContext = null;
            }
        }
    }
}
