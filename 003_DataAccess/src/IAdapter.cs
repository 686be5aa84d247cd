/*
 * Declares the delete and update operations an adapter performs on an IEntity, each returning a
 * bool.
 */
namespace DataAccess
{
	public interface IAdapter
	{
        bool Delete(IEntity entity);
        bool Update(IEntity entity);
    }
}
