// Stand-in for ARToolKit for Unity's MarkerType: the kind of marker an ARMarker tracks. Not ARToolKit's code.
public enum MarkerType
{
	SquareBarcode
}
