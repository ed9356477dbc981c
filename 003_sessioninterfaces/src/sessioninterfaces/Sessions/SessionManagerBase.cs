/*
 * Gives session managers one collection instance, created when the manager is constructed and
 * exposed read-only. Subclasses define Load and Save.
 */
namespace sessioninterfaces.Sessions
{
    using System;

    public abstract class SessionManagerBase<TClass, TCollection> where TClass: ISession where TCollection: SessionCollection<TClass>, new()
    {
        private TCollection collection = Activator.CreateInstance<TCollection>();

        protected SessionManagerBase()
        {
        }

        public abstract void Load();
        public abstract void Save();

        public TCollection SessionCollection
        {
            get
            {
                return this.collection;
            }
        }
    }
}
