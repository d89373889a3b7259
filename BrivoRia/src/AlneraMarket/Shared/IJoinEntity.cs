namespace AlneraMarket.Shared
{
    /// <summary>
    /// A join row that exposes the entity on one side of a many-to-many link.
    /// </summary>
    public interface IJoinEntity<TEntity>
    {
        TEntity Navigation { get; set; }
    }
}
