/*
 * Four note categories, one of which IViewTest returns through its read-only NotesGroup property.
 */
namespace lorsadex.views
{
    internal enum eNotesGroup { Patient, History, Summary, Tests }
}
