// Stand-in for the platform: the model's base types, written from what the accounting module calls.
using System;

namespace CALRIBEX.LANVARO.Model
{
    public interface IEntity
    {
        long ID { get; }
    }

    public interface IArchivableEntity
    {
        void Archive();
        bool IsArchived();
    }

    public interface IStatusContainer
    {
        EntityStatus GetStatus();
    }

    public interface IUrlContainer
    {
        string GetUrl(string host);
    }

    /// <summary>
    /// A stored entity. The store sets ID, CreatedDate and IsSaved and runs the hooks.
    /// </summary>
    public abstract class Entity : IEntity
    {
        public virtual long ID { get; internal set; }

        public virtual DateTime CreatedDate { get; internal set; }

        public virtual bool IsSaved { get; internal set; }

        /// <summary>
        /// Runs once, when a new entity is first saved, after ID and CreatedDate are set.
        /// </summary>
        public virtual void OnCreating()
        {
        }

        /// <summary>
        /// Runs on every save, after OnCreating for a new entity.
        /// </summary>
        protected internal virtual void OnSaving(UpdateChangeContext context)
        {
        }

        /// <summary>
        /// Runs before the entity is removed from the store.
        /// </summary>
        protected internal virtual void OnBeforeDelete()
        {
        }
    }

    public class UpdateChangeContext
    {
    }

    /// <summary>
    /// A stored object with no lifecycle of its own, such as a booking.
    /// </summary>
    public abstract class Poco
    {
        public virtual void Save()
        {
            Application.Current.Store.Add(this);
        }

        public virtual void Delete()
        {
            Application.Current.Store.Remove(this);
        }
    }

    /// <summary>
    /// A value held inside an entity rather than stored on its own.
    /// </summary>
    public abstract class Component
    {
    }

    public class EntityStatus
    {
        public enum StatusSeverity
        {
            None,
            Information,
            Success,
            Warning,
            Low,
            Medium,
            High,
            CriticalPath
        }

        public EntityStatus(string text) : this(StatusSeverity.None, text)
        {
        }

        public EntityStatus(StatusSeverity severity, string text)
        {
            Severity = severity;
            Text = text;
        }

        public StatusSeverity Severity { get; }

        public string Text { get; }

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>
    /// An error the model reports to the user.
    /// </summary>
    public class ModelException : Exception
    {
        public ModelException(string message) : base(message)
        {
        }
    }

    public class FileContent
    {
        public FileContent(string name, byte[] bytes)
        {
            Name = name;
            Content = bytes;
        }

        public string Name { get; }

        public byte[] Content { get; }
    }

    /// <summary>
    /// A stored file, such as a scanned receipt; it keeps what is written to it.
    /// </summary>
    public class EntityImage : Entity
    {
        private byte[] _content;

        public virtual string Filename { get; set; }

        public virtual void Write(byte[] content)
        {
            _content = content;
        }

        public virtual byte[] Read()
        {
            return _content;
        }
    }
}
