namespace UINavigation
{
    /// <summary>
    /// An artefact's entry in the DIY mode list, in its row of the list.
    /// </summary>
    public class DIYModeUISelectableElement : UISelectableElement
    {
        public static int TotalNumerOfRowsInListOfArtefacts;

        public int m_Row;
    }
}
