/*
 * Stores and reads the model objects in a password-protected LiteDB file named mOchrona.db, with
 * one collection per name held in the static string fields. A single instance is built by the
 * static constructor and exposed through Instance, and the private constructor builds the
 * connection string once. Every operation opens its own LiteDatabase, works on the collection the
 * caller names and disposes the database before returning, so no handle or cache lives between
 * calls. Callers choose the collection by passing one of the static names along with the element
 * type.
 */
using LiteDB;
using Repository.Model;
using System.Collections.Generic;
using System.Linq;

namespace Repository
{
    public sealed class AppContext
    {
        private readonly string _connectionString;
        public static string Users = "users";
        public static string LocalUsers = "localusers";
        public static string SafeSearch= "safesearch";
        public static string Filter = "filter";
        public static string Programs = "programs";
        public static string Lang = "lang";
        public static string DeviceAtSchoolStatus = "deviceatschoolstatus";
        public static string CurrentSid = "currentsid";
        public static string Pin="pin";
        public static AppContext Instance { get; }
        static AppContext()
        {
            Instance = new AppContext();
        }

        AppContext()
        {
            var password = SystemInformation.Device.GetUniqueKey();
            // The password comes from GetUniqueKey, so the file opens only while that call returns
            // the key it was created with; shared mode lets more than one process use the file.
            _connectionString = string.Format("Filename=mOchrona.db; Password={0}; Connection={1}", password, ConnectionType.Shared);
        }

        public T FirstOrDefault<T>(string tableName)
        {
            using (var db = new LiteDatabase(_connectionString))
            {
                var collection = db.GetCollection<T>(tableName);
                // Returns default(T), which is null for classes, when the collection is empty;
                // with several documents the first one enumerated wins.
                return collection.FindAll().FirstOrDefault();
            }
        }

        public void Add<T>(T item, string tableName)
        {
            using (var db = new LiteDatabase(_connectionString))
            {
                var collection = db.GetCollection<T>(tableName);
                collection.Insert(item);
            }
        }

        public void Update<T>(T item, string tableName)
        {
            using (var db = new LiteDatabase(_connectionString))
            {
                var collection = db.GetCollection<T>(tableName);
                // LiteDB finds the stored document by the item's Id, so the item must carry the Id
                // it was given on insert.
                collection.Update(item);
            }
        }

        public List<T> FindAll<T>(string tableName)
        {
            using (var db = new LiteDatabase(_connectionString))
            {
                var collection = db.GetCollection<T>(tableName);
                return collection.FindAll().ToList();
            }
        }

        public void Delete<T>(BsonValue id, string tableName)
        {
            using (var db = new LiteDatabase(_connectionString))
            {
                var collection = db.GetCollection<T>(tableName);
                collection.Delete(id);
            }
        }
        public void DeleteAll<T>(string tableName)
        {
            using (var db = new LiteDatabase(_connectionString))
            {
                var collection = db.GetCollection<T>(tableName);
                collection.DeleteAll();
            }
        }

        public void Drop(string tableName)
        {
            using (var db = new LiteDatabase(_connectionString))
            {
                db.DropCollection(tableName);
            }
        }

    }
}
