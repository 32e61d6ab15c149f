/*
 * Abstract base for views holding a collection of image buttons; subclasses add buttons and build
 * the layout in Render.
 */
using System.Collections.Generic;

namespace NorvaTec.Classes.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public abstract class ImageButtonCollectionComponent : ContentView
    {

        protected List<ImageButtonComponent> buttons;
     

        protected ImageButtonCollectionComponent()
        {
        }

        public abstract void AddButton(ImageButtonComponent button);

        public abstract void Render();

    }

}
