/*
 * Predicate contract that decides whether a single Blob passes a filter, where a true result means
 * it passes.
 */
using RenneRio.Helpers.PhotoCrop.Entities;

namespace RenneRio.Models.PhotoCrop
{
    public interface IBlobsFilter
    {
        bool Check(Blob blob);
    }
}
