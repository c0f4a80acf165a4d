/*
 * A view told of model changes through a handler taking sender and event arguments.
 */
namespace XbrlConverter.Assertion
{
    public interface IView
    {
        void ModelChange(object sender, ModelChangeEventArgs e);
    }
}
