/*
 * Declares five data-only classes that derive from SQLiteTableBase and expose public read-write
 * properties. They hold no logic, validation or initial values. A fresh instance therefore has
 * null strings, zero ints, false bools and DateTime.MinValue dates until a caller sets them.
 */
using System;
using SQLite;
using DortaZa;
namespace AppLib
{

    /// <summary>
    /// With no constructor, counters such as RetryCount and RateSubmitCount start at 0 and
    /// IsDeleted starts false. No ranges are checked, and no property is kept consistent with
    /// another.
    /// </summary>
    public class Post : SQLiteTableBase{
        public string Version {get;set;}
        public int Type{get;set;}
        public DateTime PostedAt{get;set;}
        public DateTime ReceivedAt{get;set;}
        public bool IsRead{get;set;}

        public string PostedBy{get;set;}
        public string PostedByUser{get;set;}
        public string LocalImageFileName{get;set;}
        public string FileSizeText{get;set;}
        public string FileExtension{get;set;}
        public int Rating{get;set;}
        public int AudioDurationInMs{get;set;}
        public int Visibility{get;set;}
        public string Txt{get;set;}
        public string TxtEncoding{get;set;}
        public string ResId{get;set;}
        public string ResName{get;set;}
        public int State{get;set;}
        public int RetryCount{get;set;}
        public int LastErrorCode{get;set;}
        public int Direction{get;set;}
        public bool IsDeleted{get;set;}
        public bool IsRatingEnabled{get;set;}
        public int RateSubmitCount{get;set;}
    }

    public class PostFields : SQLiteTableBase{
        public string FileChecksum {get;set;}
    }

    /// <summary>
    /// This class and PostQuickDetail reuse several of Post's property names and types. The code
    /// doesn't link them to Post, and each shares only what SQLiteTableBase provides.
    /// </summary>
    public class PostGalleryDetail : SQLiteTableBase{

        public string LocalImageFileName{get;set;}
        public DateTime PostedAt{get;set;}
        public string PostedBy{get;set;}
        public string PostedByUser{get;set;}
    }

    public class PostQuickDetail : SQLiteTableBase{
        public int Type{get;set;}
        public DateTime PostedAt{get;set;}
        public string PostedByUser{get;set;}
        public string Content{get;set;}
        public string ContentEncoding{get;set;}
        public int AudioDurationInMs{get;set;}
    }

    public class SynchronizedUpdates : SQLiteTableBase{
        public bool IsPublic{get;set;}
        public string UserId{get;set;}
    }
}
