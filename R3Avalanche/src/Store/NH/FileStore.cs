/*
 * Stores and reads file metadata rows through NHibernate, where T is the mapped row type and must
 * be db_content or db_submission. Each public operation opens its own session and transaction,
 * maps between rows of T and FileDetailsInfo objects, and disposes both before returning. Writes
 * go through updateFileDetailsOnlyToDatabase, which fetches by id and either updates the row or
 * creates a new one. Reads filter on the category, type, md5hash or id columns and convert each
 * row with convertFileToDetails. No state is shared between calls except the session factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using Criterion = NHibernate.Criterion;

namespace R3.Avalanche.Store.NH
{
    /// <summary>
    /// Database implementation of file store
    /// </summary>
    public class FileStore<T> :IFileStore, IAvailabilityTestable where T: db_file, new()
    {
        /// <summary>
        /// Shared by every operation; each call opens and disposes its own session from it.
        /// </summary>
        protected ISessionFactory sessionfactory;
        private readonly string tableName;
        
        public FileStore(ISessionFactory sessionFactory)
        {
            sessionfactory = sessionFactory;
            // The store only accepts the two known row types; any other T fails here at
            // construction rather than at query time.
            if (typeof(T) == typeof(db_content))
                tableName = "content";
            else if (typeof(T) == typeof(db_submission))
                tableName = "submission";
            else
                throw new ArgumentOutOfRangeException("Unknown table name for type " + typeof (T).Name);
        }


        #region IFileStore
        public FileDetailsInfo[] GetFileList(string category, FileType type)
        {
            using (var session = sessionfactory.OpenSession())
            {
                using(session.BeginTransaction())
                {
                    // Rows are matched on both category and the integer value of the FileType
                    // enum, because the type column stores the enum as an int.
                    var criteria = session.CreateCriteria<T>();
                    criteria.Add(Criterion.Restrictions.Eq("category", category));
                    criteria.Add(Criterion.Restrictions.Eq("type", (int)type));
                    return criteria.List<T>().ConvertAll(file => convertFileToDetails(file)).ToArray();
                }
            }
        }

        public FileDetailsInfo [] GetFileListExcludingCategory(string category, FileType type)
        {
            using (var session = sessionfactory.OpenSession())
            {
                using (session.BeginTransaction())
                {
                    var criteria = session.CreateCriteria<T>();
                    // Same as GetFileList, but keeps every row whose category differs from the
                    // given one.
                    criteria.Add(Criterion.Restrictions.Not(Criterion.Restrictions.Eq("category", category)));
                    criteria.Add(Criterion.Restrictions.Eq("type", (int)type));
                    return criteria.List<T>().ConvertAll(file => convertFileToDetails(file)).ToArray();
                }
            }
        }

        public FileDetailsInfo [] GetFileList(FileType type)
        {
            using (var session = sessionfactory.OpenSession())
            {
                using (session.BeginTransaction())
                {
                    var criteria = session.CreateCriteria<T>();
                    criteria.Add(Criterion.Restrictions.Eq("type", (int)type));
                    return criteria.List<T>().ConvertAll(file => convertFileToDetails(file)).ToArray();
                }
            }
        }



        /// <summary>
        /// Copies every field from the details onto the row, including the id, so the row's primary
        /// key follows fileDetails.Id.
        /// </summary>
        private void updateFileFromDetails(T file, FileDetailsInfo fileDetails)
        {
            file.id = fileDetails.Id;
            file.category = fileDetails.Category;
            file.description = fileDetails.Description;
            file.duration = fileDetails.Duration;
            file.md5hash = fileDetails.MD5Hash;
            // The timestamp is stored as an OLE Automation date, a double counting days, where the
            // fractional part is the time of day (noon adds 0.5); convertFileToDetails reverses
            // this with FromOADate.
            file.timestamp = fileDetails.Timestamp.ToOADate();
            file.type = (int)fileDetails.Type;
            // A missing storage location clears the stored file info instead of keeping the
            // previous value.
            if (fileDetails.StorageLocation != null)
                file.storefileinfo = fileDetails.StorageLocation.ToFileInfo(); 
            else
                file.storefileinfo = null;
            file.datalength = fileDetails.DataLength;
        }
       
        private static FileDetailsInfo convertFileToDetails(T file)
        {
            // A null row maps to FileDetailsInfo.Null, so lookups by a missing id return that
            // value rather than null.
            if (file == null)
                return FileDetailsInfo.Null;

            var datetime = DateTime.FromOADate(file.timestamp);
            return new FileDetailsInfo(file.id, file.description, file.category, datetime, (FileType)file.type, file.duration, file.datalength, file.md5hash)
                       {
                           StorageLocation = ContentFileStorageLocation.FromFileInfo(file.storefileinfo)
                       };
        }

        #endregion

        /// <summary>
        /// Loads the row, captures its details before deleting so they can be returned, then marks
        /// it for deletion in the caller's transaction. Any failure while loading, converting or
        /// deleting is logged; with isSilently true it returns FileDetailsInfo.Null, otherwise it
        /// throws DataStoreException.
        /// </summary>
        private FileDetailsInfo deleteFileFromDatabase(ISession session, string fileId, bool isSilently)
        {
            try
            {
                var file = session.Load<T>(fileId);
                var details = convertFileToDetails(file);
                session.Delete(file);
                return details;
            }
            catch (Exception ex)
            {
                Devel.CriticalWriteException(ex);
                if (!isSilently)
                    throw new DataStoreException(string.Format("Error deleting file {0} in data store", fileId));
            }
            return FileDetailsInfo.Null;   
        }



        private void updateFileDetailsOnlyToDatabase(ISession session, FileDetailsInfo fileDetails)
        {
            // Get returns null for an unknown id, so a new T is created; SaveOrUpdate then inserts
            // it, while an existing row is overwritten in place.
            var file = session.Get<T>(fileDetails.Id);
            if (file == null)
                file = new T();
            updateFileFromDetails(file, fileDetails);
            session.SaveOrUpdate(file);
        }

        private IList<T> getFileWithMd5(ISession session, string md5hash)
        {
            var criteria = session.CreateCriteria<T>();
            criteria.Add(Criterion.Restrictions.Eq("md5hash", md5hash));
             return criteria.List<T>();
        }



        private T getFileWithId(ISession session, string fileID)
        {
            return session.Get<T>(fileID);
        }

        /// <summary>
        /// Every file type except Notifications counts as needing encryption.
        /// </summary>
        private static bool needEncryption(FileDetailsInfo fileDetails)
        {
            return fileDetails.Type != FileType.Notifications;
        }

        #region IFileStore Members

        public void SaveFileDetailsOnly(FileDetailsInfo fileDetails)
        {
            using (var session = sessionfactory.OpenSession())
            {
                using (var tx =  session.BeginTransaction())
                {
                    updateFileDetailsOnlyToDatabase(session, fileDetails);
                    tx.Commit();
                }
            }
        }

        public FileDetailsInfo DeleteFile(string fileId, bool isSilently)
        {
            using (var session = sessionfactory.OpenSession())
            {
                using (var tx = session.BeginTransaction())
                {
                    // With isSilently true a failed delete still reaches Commit and returns
                    // FileDetailsInfo.Null.
                    var details = deleteFileFromDatabase(session, fileId, isSilently);
                    tx.Commit();
                    return details;
                }
            }
        }

        public FileDetailsInfo GetFileDetailsOnly(string fileID)
        {
            try
            {
                using (var session = sessionfactory.OpenSession())
                {
                    using (session.BeginTransaction())
                    {
                        // An unknown id yields FileDetailsInfo.Null; only real database errors
                        // reach the catch.
                        return convertFileToDetails(getFileWithId(session, fileID));
                    }
                }
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception of the DataStoreException.
                throw new DataStoreException("An error has occurred while performing database operation", ex);
            }
        }

        public List<FileDetailsInfo> GetFileDetailsOnlyInLibraryFromHash(string md5hash)
        {
            using (var session = sessionfactory.OpenSession())
            {
                using (session.BeginTransaction())
                {
                    // Several rows can share one hash, so every match is returned; no match gives
                    // an empty list.
                    return (getFileWithMd5(session, md5hash).ConvertAll(@file =>convertFileToDetails(file)));
                }
            }
        }

        public bool FileExists(string fileID)
        {
            using (var session = sessionfactory.OpenSession())
            {
                using (session.BeginTransaction())
                {
                    return getFileWithId(session, fileID) !=null;
                }
            }
        }


        /// <summary>
        /// Copies the metadata row of fromContent to a new id, toContent, without copying any file
        /// data. The target may only exist when overwriteIfExists is true; in that case
        /// updateFileDetailsOnlyToDatabase overwrites its row.
        /// </summary>
        public FileDetailsInfo DuplicateContent(string fromContent, string toContent, bool overwriteIfExists)
        {
            using (var session = sessionfactory.OpenSession())
            {
                using (var tx = session.BeginTransaction())
                {
                    var fetchedContent = getFileWithId(session,fromContent);

                    if (fetchedContent == null)
                        throw new FilerServiceException(string.Format("Content {0} doesn't exists.", fromContent));

                    
                    if(getFileWithId(session,toContent) != null && overwriteIfExists == false)
                        throw new DataStoreException(string.Format("Target Content {0} already exists in the database.",toContent));
                    
                    var details = convertFileToDetails(fetchedContent);
                        
                    var storageLocation = details.StorageLocation;
                    // The details are cloned so that changing the id and storage location does not
                    // alter the object built from the source row.
                    var duplictingfile = SerializeUtils.Clone(details);
                    duplictingfile.Id = toContent;
                    // The copy keeps the source's content category but points its storage location
                    // at the new id.
                    duplictingfile.StorageLocation = new ContentFileStorageLocation(storageLocation.ContentCategory, toContent);
                    
                    updateFileDetailsOnlyToDatabase(session, duplictingfile);

                    tx.Commit();
                    return duplictingfile;
                }
            }
        }


        public long UsedStorageInBytes
        {
            get
            {
                using (var session = sessionfactory.OpenSession())
                {
                    // Sums the datalength column over all rows of T, giving the total bytes
                    // recorded for this table.
                    var c = session.CreateCriteria<T>();
                    c.SetProjection(NHibernate.Criterion.Projections.Sum("datalength"));
                    return c.UniqueResult<long>();
                }
            }
        }
        
        #endregion

        #region IAvailabilityTestable Members

        public void TestAvailability()
        {
            // nothing to do .. as we are using a NH Factory .. we always have to be ready
        }

        #endregion
        
        /// <summary>
        /// Lets callers convert a row they already hold, with the same null handling as the
        /// internal conversion.
        /// </summary>
        public static FileDetailsInfo ExtractFileDetails(T content)
        {
            return convertFileToDetails(content);
        }
    }
}
