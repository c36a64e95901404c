namespace ZALVATIA
{
	/// <summary>
	/// The mesh UI element classes, by name (System.Type.GetType of the name gives the class), for constraining
	/// a UI transition to children of one type. None: any type.
	/// </summary>
	public enum UIElementType
	{
		None,
		UIElement,
		UIDecorator,
		UIPanel,
		UIControl,
		UIRoot,
		UIBorder,
		UIImage,
		UITextBlock,
		UIButton,
		UIDragControl,
		UIScrollViewer,
		UICanvas,
		UIDockPanel,
		UIGrid,
		UIStackPanel,
		UIUniformGrid,
		UIWrapPanel,
		UIMesh,
		UIGameObject,
		UIViewport3D
	}
}
