/*
 * Runs SearchDatabaseManager's private indexBook, the step its indexing thread takes for a queued
 * book, on a file that is not a PDF. It checks that no exception escapes the call and that the
 * book is left in the INDEXING state. The manager and the book are made without constructors; a
 * queue, a synchronization context, a lock object and the book's path and status are set by
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Xunit;

namespace ZensaVel.Tests
{
    // The library index's indexing of one queued book, as its indexing thread runs it.
    public class SearchIndexTests
    {
        private static void Set(object target, string field, object value)
        {
            // Looks the field up on the object's runtime type, public or not, so one helper can
            // fill the manager, the book and the nested parameter object.
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).SetValue(target, value);
        }

        [Fact]
        public void AnUnreadableBookIsLeftToResumeWithoutAnEscapingException()
        {
            // A GUID in the name keeps runs apart in the shared temp folder.
            string file = Path.Combine(Path.GetTempPath(), "unreadable " + Guid.NewGuid() + ".pdf");
            File.WriteAllText(file, "not a book");
            try
            {
                SearchDatabaseManager index = (SearchDatabaseManager)RuntimeHelpers.GetUninitializedObject(typeof(SearchDatabaseManager));
                GC.SuppressFinalize(index);
                Set(index, "indexingQ", new Queue<BookInfo>());
                Set(index, "_context", new SynchronizationContext());
                Set(index, "threadSynchObject", new object());
                BookInfo book = (BookInfo)RuntimeHelpers.GetUninitializedObject(typeof(BookInfo));
                Set(book, "_filePathAndName", file);
                Set(book, "_bookStatus", LoadingStates.NOT_INDEXED);
                MethodInfo indexBook = typeof(SearchDatabaseManager).GetMethod("indexBook", BindingFlags.NonPublic | BindingFlags.Instance);
                object param = Activator.CreateInstance(typeof(SearchDatabaseManager).GetNestedType("SearchParameters", BindingFlags.NonPublic));
                Set(param, "bookInfo", book);

                // On the indexing thread an exception that leaves this call ends the program.
                indexBook.Invoke(index, new object[] { param });
                // If indexBook had thrown, Invoke would have wrapped the exception in a
                // TargetInvocationException and failed the test before reaching this line.
                Assert.Equal(LoadingStates.INDEXING, book.BookStatus);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
