/*
 * Abstract base for a named storage value that an IInternalSyncValueController keeps in sync as
 * bytes. Initialise creates the lock and a fresh version id, then attaches the value under its
 * field name. Subclasses hold the data and turn it to and from bytes. A change made while a lock
 * from Lock or ReadLock is open is not reported at once: handleValueChanged records it, and the
 * report is sent when a Lock is disposed. Change and conflict callbacks from the controller
 * rebuild detached instances from byte snapshots, and they call user handlers only when the two
 * snapshots differ.
 */
using System;
using System.Runtime.Serialization;
using System.Threading;
using R3.Avalanche.Plugin.Plugin;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Apps.Base {
	public abstract class InternalPluginStorageValueBase<T> : SponsoredMarshalByRefObject, IInternalPluginStorageValue<T> {
    	public ConflictEventHandler<Object> ConflictHandler { get; set; }
		public event Action<String> OnUnhandledExceptionOccurred;
		public event OnValueChangedEventHandler<T> OnValueChanged;

		protected Guid syncVersioningId;
        protected String fieldName;
        protected IInternalSyncValueController valueController;
        
        /// <summary>
        /// Created in Initialise with recursion allowed, so a thread holding a lock can take
        /// another; before that it is null.
        /// </summary>
        private ReaderWriterLockSlim rwl;
        /// <summary>
        /// Set when a change arrives while updatingLockCounter is nonzero; cleared when the
        /// deferred report is made.
        /// </summary>
        private bool needToFireOnValueChanged;
        private int updatingLockCounter;

		/// <summary>
		/// Builds a standalone instance from a byte snapshot; used to compare old and new content.
		/// </summary>
		protected abstract T createNewInstance( byte[] contentBytes );
		internal InternalPluginStorageValueBase () {}

		private class PluginStorageLock : MarshalByRefObjectPersistent, IPluginStorageLock {
			private const int LOCK_TIME_MSEC = 100;
			private bool readOnly;
		    public  InternalPluginStorageValueBase<T> storageValue = null;

			public PluginStorageLock( InternalPluginStorageValueBase<T> storageValue, bool readOnly ) {
                // Before Initialise rwl is null, so this lock holds nothing and its Dispose does
                // nothing.
                if (storageValue.rwl == null)
                {
                    //Disposed delayed thread?
                    return;
                }

				this.storageValue = storageValue;
                this.readOnly     = readOnly;

                // Both Lock and ReadLock take the exclusive write lock; readOnly only decides
                // whether release may send a deferred change report.
                storageValue.rwl.EnterWriteLock();
                storageValue.updatingLockCounter++;
			}

			public void Dispose() {
                if (storageValue != null)
                {
                    // The counter drops before the report, so handleValueChanged sees zero once
                    // the outermost lock is released; with nested locks it stays nonzero and the
                    // report is deferred again.
                    storageValue.updatingLockCounter--;
                    storageValue.rwl.ExitWriteLock();
                    if (!readOnly)
                    {
                        storageValue.handleWriterLockDisposed();
                    }
                }
			}
		}

		#region IPluginStorageValue
		public void Dispose() {
			valueController.DetachPluginValue(fieldName);

			OnUnhandledExceptionOccurred = null;
		    OnValueChanged               = null;
		    ConflictHandler              = null;
		    valueController              = null;
		}

		#region ISerializable implementation
		/// <summary>
		/// Only fieldName is restored; the lock, version id and controller come from a later
		/// Initialise.
		/// </summary>
		protected InternalPluginStorageValueBase( SerializationInfo original_info , StreamingContext context ) {
			var info  = Versioning.GetDeserializer(original_info, context, typeof(InternalPluginStorageValueBase<T>));

			fieldName = info.GetString   ("fieldName");
		}

		public virtual void GetObjectData( SerializationInfo original_info , StreamingContext context ) {
			var info = Versioning.GetSerializer(original_info, context, typeof(InternalPluginStorageValueBase<T>));

			info.AddValue("fieldName" , fieldName);
		}
		#endregion
		
		public void Initialise( String fieldName , IInternalSyncValueController internalPluginStorage ) {
			rwl = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
			this.fieldName   = fieldName;
			syncVersioningId = Guid.NewGuid();
			
			valueController = internalPluginStorage;
			valueController.AttachPluginValue(fieldName, this);
		}
		
		public IPluginStorageLock Lock() {
			return new PluginStorageLock(this, false);
		}

		public IPluginStorageLock ReadLock() {
			return new PluginStorageLock(this, true);
		}

		private void handleWriterLockDisposed() {
            if (needToFireOnValueChanged)
            {
                needToFireOnValueChanged = false;
                handleValueChanged();
            }
		}

		protected void handleValueChanged()
		{
            handleValueChanged(true);
		}

        protected void handleValueChanged(bool tellInternalPlugin)
        {
            // Example: inside using(Lock()) an Add sets needToFireOnValueChanged; disposing the
            // lock brings the counter to 0 and handleWriterLockDisposed calls this again, which
            // now reaches the controller.
            if (updatingLockCounter != 0)
            {
                needToFireOnValueChanged = true;
                return;
            }

            if (tellInternalPlugin && valueController != null)
            {
                valueController.HandleValueChanged(fieldName);
    		}
		}
		#endregion
		
		#region Internal synchronization value methods
		public abstract byte[] SyncPullBytesArray();
		public abstract void SyncPushBytesArray(byte[] binValue, Guid newVersioningId);
		public Guid SyncVersioningId {
			get {
				return syncVersioningId;
			}
		}

		public void SyncHandleFieldValueChangedEvent(byte[] oldContentBytes, byte[] newContentBytes, bool isRemoteChange) {
			
			var old_object = createNewInstance(oldContentBytes);
			var new_object = createNewInstance(newContentBytes);
			
			if(StructureUtils.SmartEquals(old_object, new_object))
				return;

			// The handler runs through GuiAction.DoWithoutBlocking, so it may run after this
			// method returns; fireOnValueChanged checks equality again and routes handler
			// exceptions to OnUnhandledExceptionOccurred.
			GuiAction.DoWithoutBlocking(()=> fireOnValueChanged(old_object, new_object, isRemoteChange));
		}

		public void HandleObjectSubscribed()
		{
			// Subscribing detaches this value from its controller and clears all handlers.
			Dispose();
		}

		private void fireOnValueChanged(T old_object, T new_object, bool isRemoteChange) {
			try {
				if(!StructureUtils.SmartEquals(old_object, new_object) && OnValueChanged!=null)
					OnValueChanged(old_object, new_object, isRemoteChange);
			} catch(Exception e) {
				fireOnUnhandledExceptionOccurred(e.ToString());
			}
		}
		
		public void SyncHandleConflict(byte[] oldContentBase, byte[] workingContentValue) {
			// The write lock is held for the whole handler, so changes the handler makes are
			// reported once, when the lock is released.
			using(this.Lock()) {

                var handler = (ConflictHandler != null) ? ConflictHandler : internalConflictHandler;

				var oldContentObject     = createNewInstance(oldContentBase);
				var workingContentObject = createNewInstance(workingContentValue);
	
				if(!StructureUtils.SmartEquals(oldContentObject, workingContentObject)) {
					try {
						handler(oldContentObject, workingContentObject);
					} catch(Exception e) {
						fireOnUnhandledExceptionOccurred(e.ToString());
					}
				}
			}
		}
		
		protected abstract void internalConflictHandler(object baseValue, object uncommitedValue);
		#endregion

		#region Serialization Helper methods
		protected void fireOnUnhandledExceptionOccurred( string errorMessage ) {
			if( OnUnhandledExceptionOccurred != null ) {
				OnUnhandledExceptionOccurred(errorMessage);
			}
		}

		protected V deserializeObject<V>( byte[] data ) {
			// Null bytes give default(V) without trying to deserialize; other failures are
			// reported and rethrown.
			if( data == null ) {
				return default(V);
			}
			try {
				return (V)SerializeUtils.FromByteArray(data);
			}
			catch( Exception e ) {
				fireOnUnhandledExceptionOccurred(e.ToString());

				throw;
			}
		}

		protected byte[] serializeObject( object objValue ) {
			try {
				Exception lastException = null;
				// Up to 10 attempts, with a 100 ms sleep after each failure, about one second in
				// all before the last exception is thrown.
				for(int i = 0; i < 10; i++)
				{
					try
					{
						return SerializeUtils.ToByteArray(objValue);
					}
					catch ( Exception e ) {
						lastException = e;
					}

					Thread.Sleep(100);
				}

				if( lastException == null ) {
					lastException = new SerializationException("Failed to serialize synchronization object.");
				}
				throw lastException;
			}
			catch( Exception e ) {
				// Reports the failure, including the last attempt's exception, before passing it
				// on.
				fireOnUnhandledExceptionOccurred(e.ToString());

				throw;
			}
		}
		#endregion
	}
}
