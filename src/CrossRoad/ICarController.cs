/*
 * Contract for a controller that vehicles can be added to or removed from.
 */
namespace CrossRoad
{
	public interface ICarController
	{
		void RemoveCar(Vehicle car);
		void AddCar(Vehicle car);
	}
}
