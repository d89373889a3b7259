/*
 * Enumerations that classify a detected shape and pick the criterion used to order a collection of
 * objects.
 */
namespace RenneRio.Helpers.PhotoCrop.Entities.Enums
{
    public enum ShapeType
    {
        Unknown,
        Circle,
        Triangle,
        Quadrilateral
    }

    public enum ObjectsOrder
    {
        None,
        Size,
        Area,
        YX,
        XY
    }
}
