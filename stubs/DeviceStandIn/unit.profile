# Device stand-in profile: the state the stand-in unit starts with, one "key = value" a line.
# Keys that may repeat: module (the Bluetooth module's stored SET lines), info (its INFO lines)
# and bus (Class 2 bus lines in hex, streamed in dump mode).
version = 3.1.7
# $S: state (BesState number), button, LED, protocol
state = 9
button = 2
led = 1
protocol = 1
# $H: millivolts and heat-sink temperature in C
millivolts = 12500
temperature = 25
# Audio: volume in decimal, gains in hex, software pre-amp 0|1, hardware pre-amp 0|1|2|FF
volume = 7
micgain = A
outputgain = 8
swpreamp = 0
hwpreamp = 1
# $b?: unit configuration in hex (1 = FM, 2 = steering-wheel microphone)
config = 03
# $C: service, call active, call setup, battery 0-5, signal 0-5, battery warning, charger,
# on hold, roaming, roaming network
phone = 1,1,0,4,3,0,1,0,1,Stand-in Net
callerid = 5551234
# Bootloader: the signature of the unit's processor (hex), its block size and flash size
signature = 1E950F
blocksize = 128
flashsize = 32768
# The MAC lies outside the range that the upgrade window licenses.
module = SET BT BDADDR 00:07:80:12:34:56
module = SET BT NAME Stand-in Unit
module = SET BT AUTH * 1234
module = SET PROFILE HFP ON
module = SET BT PAIR 00:11:22:33:44:55 0a1b2c3d4e5f
info = Stand-in module firmware
info = 5.0.2 build 1100
bus = E8 FF A6 03 E5
bus = 08 FF 60 03 98
bus = 88 25 28 07 00 18
