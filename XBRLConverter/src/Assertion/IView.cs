/*
 * Contract for a view that is told of model changes through ModelChange.
 */
namespace XBRLConverter.Assertion {
    public interface IView {
        void ModelChange(object sender, ModelChangeEventArgs e);
    }
}
