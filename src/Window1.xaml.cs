/*
 * A touch-and-mouse piano window that sends notes to a MIDI output, records key presses with
 * timestamps and plays them back. Every key handler (touch down, up, enter, leave and mouse) goes
 * through keyDown and keyUp, which send note on or note off on channel 0. While recording, those
 * two methods also append NoteEvent entries to melodys. The Record button sets startTime, which is
 * both the recording flag and the time origin, and Stop clears it. Play starts a 50 ms timer whose
 * tick handler walks melodys through playPointer and replays each event once its offset has
 * elapsed since playStart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Controls.Ribbon;
using System.Windows.Controls.Primitives;

namespace PianoTouch
{
    /// <summary>
    /// Window1.xaml の相互作用ロジック
    /// </summary>
    public partial class Window1 : RibbonWindow
    {
        /// <summary>
        /// The single MIDI output used by live playing, playback and both selectors; every note and
        /// program change here goes to channel 0.
        /// </summary>
        private MidiOutput midiout = new MidiOutput();
        private const string AppTitle = "ピアノTouch!";
        /// <summary>
        /// Fill shown on a key while it is held; keyUp puts the normal black or white fill back.
        /// </summary>
        private Brush selectBrush = new SolidColorBrush(Colors.Azure);

        /// <summary>
        /// Maps each instrument's display name to the program number 0–127 passed to ProgramChange.
        /// Its keys fill listbox1, and both the list box and the ribbon gallery look up selections
        /// here by their text.
        /// </summary>
        private Dictionary<string, int> melodyColors = new Dictionary<string, int>();

        /// <summary>
        /// A Windows Forms timer raises Tick on the UI thread, so play can set the window title
        /// directly.
        /// </summary>
        private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        /// <summary>
        /// TickCount origin of the current recording. Zero means not recording, which keyDown and
        /// keyUp check before appending events.
        /// </summary>
        private int startTime;
        /// <summary>
        /// TickCount at which playback began; each event's Time is added to it to find when that
        /// event is due.
        /// </summary>
        private int playStart;
        /// <summary>
        /// Index of the next event to play in melodys, or -1 when no playback is running.
        /// </summary>
        private int playPointer = -1;
        /// <summary>
        /// Recorded events in the order they happened, each with its offset in milliseconds from
        /// startTime.
        /// </summary>
        private List<NoteEvent> melodys = new List<NoteEvent>();

        public Window1()
        {
            this.InitializeComponent();
            melodyColors.Add("ピアノ", 0);
            melodyColors.Add("ブライトピアノ", 1);
            melodyColors.Add("エレクトリックグランドピアノ", 2);
            melodyColors.Add("ホンキートンクピアノ", 3);
            melodyColors.Add("エレクトリックピアノ", 4);
            melodyColors.Add("エレクトリックピアノ2", 5);
            melodyColors.Add("ハープシコード", 6);
            melodyColors.Add("クラビネット", 7);
            melodyColors.Add("チェレスタ", 8);
            melodyColors.Add("グロッケンシュピール", 9);
            melodyColors.Add("オルゴール", 10);
            melodyColors.Add("ヴィブラフォン", 11);
            melodyColors.Add("マリンバ", 12);
            melodyColors.Add("シロフォン", 13);
            melodyColors.Add("チューブラーベル", 14);
            melodyColors.Add("ダルシマー", 15);
            melodyColors.Add("ドローバーオルガン", 16);
            melodyColors.Add("パーカッシブオルガン", 17);
            melodyColors.Add("ロックオルガン", 18);
            melodyColors.Add("チャーチオルガン", 19);
            melodyColors.Add("リードオルガン", 20);
            melodyColors.Add("アコーディオン", 21);
            melodyColors.Add("ハーモニカ", 22);
            melodyColors.Add("タンゴアコーディオン", 23);
            melodyColors.Add("アコースティックギター（ナイロン弦）", 24);
            melodyColors.Add("アコースティックギター（スチール弦）", 25);
            melodyColors.Add("ジャズギター", 26);
            melodyColors.Add("クリーンギター", 27);
            melodyColors.Add("ミュートギター", 28);
            melodyColors.Add("オーバードライブギター", 29);
            melodyColors.Add("ディストーションギター", 30);
            melodyColors.Add("ギターハーモニクス", 31);
            melodyColors.Add("アコースティックベース", 32);
            melodyColors.Add("フィンガー・ベース", 33);
            melodyColors.Add("ピック・ベース", 34);
            melodyColors.Add("フレットレスベース", 35);
            melodyColors.Add("スラップベース 1", 36);
            melodyColors.Add("スラップベース 2", 37);
            melodyColors.Add("シンセベース 1", 38);
            melodyColors.Add("シンセベース 2", 39);
            melodyColors.Add("ヴァイオリン", 40);
            melodyColors.Add("ヴィオラ", 41);
            melodyColors.Add("チェロ", 42);
            melodyColors.Add("コントラバス", 43);
            melodyColors.Add("トレモロ", 44);
            melodyColors.Add("ピッチカート", 45);
            melodyColors.Add("ハープ", 46);
            melodyColors.Add("ティンパニ", 47);
            melodyColors.Add("ストリングアンサンブル 1", 48);
            melodyColors.Add("ストリングアンサンブル 2", 49);
            melodyColors.Add("シンセストリングス 1", 50);
            melodyColors.Add("シンセストリングス 2", 51);
            melodyColors.Add("声「あー」", 52);
            melodyColors.Add("声「おー」", 53);
            melodyColors.Add("シンセヴォイス", 54);
            melodyColors.Add("オーケストラヒット", 55);
            melodyColors.Add("トランペット", 56);
            melodyColors.Add("トロンボーン", 57);
            melodyColors.Add("チューバ", 58);
            melodyColors.Add("ミュートトランペット", 59);
            melodyColors.Add("フレンチ・ホルン", 60);
            melodyColors.Add("ブラスセクション", 61);
            melodyColors.Add("シンセブラス 1", 62);
            melodyColors.Add("シンセブラス 2", 63);
            melodyColors.Add("ソプラノサックス", 64);
            melodyColors.Add("アルトサックス", 65);
            melodyColors.Add("テナーサックス", 66);
            melodyColors.Add("バリトンサックス", 67);
            melodyColors.Add("オーボエ", 68);
            melodyColors.Add("イングリッシュホルン", 69);
            melodyColors.Add("ファゴット", 70);
            melodyColors.Add("クラリネット", 71);
            melodyColors.Add("ピッコロ", 72);
            melodyColors.Add("フルート", 73);
            melodyColors.Add("リコーダー", 74);
            melodyColors.Add("パンフルート", 75);
            melodyColors.Add("茶瓶", 76);
            melodyColors.Add("尺八", 77);
            melodyColors.Add("口笛", 78);
            melodyColors.Add("オカリナ", 79);
            melodyColors.Add("矩形波", 80);
            melodyColors.Add("ノコギリ波", 81);
            melodyColors.Add("カリオペ", 82);
            melodyColors.Add("チフ", 83);
            melodyColors.Add("チャラング", 84);
            melodyColors.Add("声", 85);
            melodyColors.Add("フィフスズ", 86);
            melodyColors.Add("バス + リード", 87);
            melodyColors.Add("ファンタジア", 88);
            melodyColors.Add("ウォーム", 89);
            melodyColors.Add("ポリシンセ", 90);
            melodyColors.Add("クワイア", 91);
            melodyColors.Add("ボウ", 92);
            melodyColors.Add("メタリック", 93);
            melodyColors.Add("ハロー", 94);
            melodyColors.Add("スウィープ", 95);
            melodyColors.Add("雨", 96);
            melodyColors.Add("サウンドトラック", 97);
            melodyColors.Add("クリスタル", 98);
            melodyColors.Add("アトモスフィア", 99);
            melodyColors.Add("ブライトネス", 100);
            melodyColors.Add("ゴブリン", 101);
            melodyColors.Add("エコー", 102);
            melodyColors.Add("サイファイ", 103);
            melodyColors.Add("シタール", 104);
            melodyColors.Add("バンジョー", 105);
            melodyColors.Add("三味線", 106);
            melodyColors.Add("琴", 107);
            melodyColors.Add("カリンバ", 108);
            melodyColors.Add("バグパイプ", 109);
            melodyColors.Add("フィドル", 110);
            melodyColors.Add("シャハナーイ", 111);
            melodyColors.Add("ティンクルベル", 112);
            melodyColors.Add("アゴゴ", 113);
            melodyColors.Add("スチールドラム", 114);
            melodyColors.Add("ウッドブロック", 115);
            melodyColors.Add("太鼓", 116);
            melodyColors.Add("メロディックタム", 117);
            melodyColors.Add("シンセドラム", 118);
            melodyColors.Add("逆シンバル", 119);
            melodyColors.Add("ギターフレットノイズ", 120);
            melodyColors.Add("ブレスノイズ", 121);
            melodyColors.Add("海岸", 122);
            melodyColors.Add("鳥の囀り", 123);
            melodyColors.Add("電話のベル", 124);
            melodyColors.Add("ヘリコプター", 125);
            melodyColors.Add("拍手", 126);
            melodyColors.Add("銃声", 127);

            // The list shows exactly the dictionary keys, so listbox1_MouseUp can look the
            // selected text straight back up.
            foreach (string color in melodyColors.Keys)
            {
                listbox1.Items.Add(color);
            }

            // Device names are added in device order, so an item's index in portGallery is the
            // device number that portGallery_SelectionChanged opens.
            foreach (MidiOutput.MidiOutCaps item in midiout.Devices)
            {
                this.portGallery.Items.Add(item.ProductName);
            }

            // Each tick sends every event that has come due since the last one, so a replayed note
            // can be up to about one interval late.
            timer.Interval = 50;
            timer.Tick += new EventHandler(play);
        }

        /// <summary>
        /// Sends every event whose due time (playStart + Time) is already past, advancing
        /// playPointer, and stops the timer after the last one. For example, with playStart 10000
        /// and events at 250 and 260 ms, a tick at TickCount 10270 sends both and leaves the rest
        /// for later ticks.
        /// </summary>
        private void play(object sender, EventArgs e)
        {
            var melody = this.melodys[this.playPointer];
            while(this.playStart + melody.Time < Environment.TickCount)
            {
                if(melody.IsDown)
                {
                    // Stored notes are offsets from 60, which is middle C in MIDI numbering, and
                    // are sent at full velocity 127.
                    midiout.NoteOn(0, 60 + melody.Note, 127);
                }
                else
                {
                    midiout.NoteOff(0, 60 + melody.Note);
                }


                playPointer++;
                // Reaching the end returns to the idle value -1 and stops the timer. The break
                // keeps the loop from indexing past the list.
                if(playPointer == melodys.Count)
                {
                    playPointer = -1;
                    timer.Stop();
                    this.Title = AppTitle;
                    break;
                }
                else
                {
                    melody = this.melodys[this.playPointer];
                }


            }
            
        }

        /// <summary>
        /// Opens device 0 with program 0 at startup, so keys can sound before any port or
        /// instrument is chosen.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            midiout.Open(0);
            midiout.ProgramChange(0, 0);
            midiout.Reset();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            midiout.Close();
        }

        /// <summary>
        /// The key's Tag holds "note,flag". The note is a semitone offset from 60, so a Tag of
        /// "3,1" sounds note 63.
        /// </summary>
        private void keyDown(int id, Rectangle key)
        {
            var token = key.Tag.ToString().Split(',');
            int note = int.Parse(token[0]);

            midiout.NoteOn(0, 60 + note, 127);
            // The event time is milliseconds since startTime, measured in the same TickCount units
            // that play compares against.
            if(startTime != 0)
                this.melodys.Add(new NoteEvent(note, Environment.TickCount - startTime, true));
            key.Fill = this.selectBrush;
        }

        private void keyUp(int id, Rectangle key)
        {
            var token = key.Tag.ToString().Split(',');
            int note = int.Parse(token[0]);

            midiout.NoteOff(0, 60 + note);
            if (startTime != 0)
                this.melodys.Add(new NoteEvent(note, Environment.TickCount - startTime, false));


            // A flag of "1" marks a black key. The fill is copied from the blackKey or whiteKey
            // shape, so released keys look like those template shapes.
            if (token[1] == "1")
            {
                key.Fill = this.blackKey.Fill;
            }
            else
            {
                key.Fill = this.whiteKey.Fill;
            }
        }

        private void key_TouchDown(object sender, TouchEventArgs e)
        {
            var key = (Rectangle)sender;
            this.keyDown(e.TouchDevice.Id, key);
            // Marking the touch as handled stops this routed event from bubbling further up the
            // element tree.
            e.Handled = true;
        }

        private void key_TouchUp(object sender, TouchEventArgs e)
        {
            var key = (Rectangle)sender;
            this.keyUp(e.TouchDevice.Id, key);
            e.Handled = true;
        }

        /// <summary>
        /// Enter and leave mirror down and up, so sliding a finger across the keyboard releases the
        /// key it leaves and sounds the key it enters.
        /// </summary>
        private void key_TouchEnter(object sender, TouchEventArgs e)
        {
            var key = (Rectangle)sender;
            this.keyDown(e.TouchDevice.Id, key);
            e.Handled = true;
        }

        private void key_TouchLeave(object sender, TouchEventArgs e)
        {
            var key = (Rectangle)sender;
            this.keyUp(e.TouchDevice.Id, key);
            e.Handled = true;
        }

        /// <summary>
        /// Mouse input has no touch device, so a fixed id of 1 is passed instead.
        /// </summary>
        private void key_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var key = (Rectangle)sender;
            this.keyDown(1, key);
        }

        private void key_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var key = (Rectangle)sender;
            this.keyUp(1, key);
        }

        /// <summary>
        /// The selected gallery item's content text must be a key of melodyColors, or the
        /// dictionary lookup throws.
        /// </summary>
        private void changeColor(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            RibbonGalleryItem item = e.NewValue as RibbonGalleryItem;
            int program = melodyColors[item.Content.ToString()];
            midiout.ProgramChange(0, program);
        }

        private void selectColor_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the instrument list between shown and hidden.
            bool isVisible = this.listbox1.Visibility == Visibility.Visible;
            this.listbox1.Visibility = isVisible ? Visibility.Hidden : Visibility.Visible;
        }

        /// <summary>
        /// Any click hides the list, but the program only changes when an item is actually
        /// selected.
        /// </summary>
        private void listbox1_MouseUp(object sender, MouseButtonEventArgs e)
        {
            
            this.listbox1.Visibility = Visibility.Hidden;
            if (listbox1.SelectedItem == null)
                return;
            int program = melodyColors[listbox1.SelectedItem.ToString()];
            midiout.ProgramChange(0, program);
        }
        
        private void recordButton_Click(object sender, RoutedEventArgs e)
        {
            this.Title = AppTitle + " (録音中)";
            // Moving the origin 200 ms into the past keeps startTime nonzero. It also shifts every
            // recorded event 200 ms later, so on playback the first note sounds at least 200 ms
            // after Play.
            this.startTime = Environment.TickCount - 200;
            // Each recording replaces the previous one instead of adding to it.
            this.melodys.Clear();
            this.playButton.IsEnabled = false;
            this.recordButton.IsEnabled = false;
            this.stopButton.IsEnabled = true;
        }

        private void playButton_Click(object sender, RoutedEventArgs e)
        {
            // With nothing recorded there is nothing to play, and the buttons stay as they are.
            if (this.melodys.Count == 0)
                return;

            this.Title = AppTitle + " (再生中)";
            // Starting the timer before setting playPointer does no harm, because Tick runs on
            // this same UI thread and cannot fire until this handler returns.
            timer.Start();
            this.playPointer = 0;
            this.playStart = Environment.TickCount;
            this.playButton.IsEnabled = false;
            this.recordButton.IsEnabled = false;
            this.stopButton.IsEnabled = true;
        }

        private void stopButton_Click(object sender, RoutedEventArgs e)
        {
            this.Title = AppTitle;
            // Zeroing startTime ends recording, so later key presses still sound but are no longer
            // stored.
            this.startTime = 0;
            timer.Stop();
            // During playback, every note-on already sent before playPointer gets a matching
            // note-off, so no note keeps sounding after Stop. When idle, playPointer is -1, and
            // Take(-1) yields nothing.
            foreach (var melody in this.melodys.Take(this.playPointer).Where(m => m.IsDown))
            {
                midiout.NoteOff(0, 60 + melody.Note);
            }
            this.playPointer = -1;
            this.playButton.IsEnabled = true;
            this.recordButton.IsEnabled = true;
            this.stopButton.IsEnabled = false;
        }

        private void exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Reopens the output on the device at the selected item's index and resets the program to
        /// 0. The instrument chosen earlier is not carried over to the new device.
        /// </summary>
        private void portGallery_SelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            midiout.Close();
            midiout.Open(this.portGallery.Items.IndexOf(e.NewValue));
            midiout.ProgramChange(0,0);
        }


    }
}
