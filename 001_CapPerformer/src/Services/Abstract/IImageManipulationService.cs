using System.Threading.Tasks;
using System.Windows.Media;

namespace CapPerformer.Services.Abstract
{
    public interface IImageManipulationService
    {
        /// <summary>
        /// Index of the currently selected cap among the found circles.
        /// </summary>
        int CurrentCap { get; }

        int FoundCircles { get; }

        string OriginalPath { get; }

        /// <summary>
        /// Выбрать (нажать) на крышку слева от текущей
        /// </summary>
        ImageSource StoopCapLeft();

        /// <summary>
        /// Выбрать (нажать) на крышку справа от текущей
        /// </summary>
        ImageSource StoopCapRight();

        /// <summary>
        /// Вернуть исходное изображение, отменив наложение крышек
        /// </summary>
        ImageSource OriginalImage();

        /// <summary>
        /// The showNext value is passed straight to the implementation; its meaning is not fixed by
        /// this contract.
        /// </summary>
        ImageSource CropImage(int showNext);

        /// <summary>
        /// The extension is passed separately from fullPath.
        /// </summary>
        void SaveImage(string fullPath, string extension);

        /// <summary>
        /// Загрузить и отобразить сканированное изображение
        /// </summary>
        /// <param name="filePath"></param>
        Task LoadScan(string filePath);

        /// <summary>
        /// Неверный круг. Сдвиг круга вверх
        /// </summary>
        ImageSource MoveCapUp();

        /// <summary>
        /// Неверный круг. Сдвиг круга вниз
        /// </summary>
        ImageSource MoveCapDown();

        /// <summary>
        /// Неверный круг. Сдвиг круга влево
        /// </summary>
        ImageSource MoveCapLeft();

        /// <summary>
        /// Неверный круг. Сдвиг круга вправо
        /// </summary>
        ImageSource MoveCapRight();

        /// <summary>
        /// Поиск кругов - крышек на обработанном скане
        /// </summary>
        Task<ImageSource> FindCapsOnLoadedScan();
    }
}
