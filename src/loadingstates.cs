/*
 * The states an item passes through while it loads, is indexed and is deleted.
 */
namespace ZensaVel
{
    public enum LoadingStates {TO_BE_LOADED, LOADING, INDEXED, NOT_INDEXED, INDEXING, TO_BE_DELETED, READY_TO_DELETE, NOT_FOUND};
}
